#pragma warning disable 1591

namespace Welrazo.Droid {
    
    
    /// <summary>
    ///  Resource files
    /// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
    public partial class Resource {
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }

        public partial class Drawable {
            
            // aapt resource value: 0x7F0701A0
            public const int ic_stat_remote = 2131165600;
            
            private Drawable() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7F0C0002
            public const int Tabs = 2131492866;
            
            // aapt resource value: 0x7F0C0003
            public const int Toolbar = 2131492867;
            
            private Layout() {
            }
        }
        
        public partial class Raw {
            
            public const int snd_click_05 = 2131558400;
            public const int snd_click_07 = 2131558401;
            public const int MetronomeClick_Woodblock = 2131558402;
            public const int bass_drum_01 = 2131558403;
            public const int bass_drum_02 = 2131558404;
            public const int beep = 2131558405;
            public const int bongo_01 = 2131558406;
            public const int bongo_02 = 2131558407;
            public const int castanets = 2131558408;
            public const int clave = 2131558409;
            public const int claves_01 = 2131558410;
            public const int claves_02 = 2131558411;
            public const int click_01 = 2131558412;
            public const int click_02 = 2131558413;
            public const int click_03 = 2131558414;
            public const int click_04 = 2131558415;
            public const int click_05 = 2131558416;
            public const int click_07 = 2131558417;
            public const int click_1 = 2131558418;
            public const int click_1_high_pitch = 2131558419;
            public const int cowbell_01 = 2131558420;
            public const int cowbell_02 = 2131558421;
            public const int snd_click_06 = 2131558422;
            public const int snd_click_08 = 2131558423;
            public const int cowbell_03 = 2131558424;
            public const int cowbell_04 = 2131558425;
            public const int cowbell_05 = 2131558426;
            public const int cowbell_06 = 2131558427;
            public const int hi_hat_1 = 2131558428;
            public const int hi_hat_2 = 2131558429;
            public const int hi_hat_3 = 2131558430;
            public const int hi_hat_open = 2131558431;
            public const int maracas = 2131558432;
            public const int metro_click_1 = 2131558433;
            public const int snd_snare_rim_click_01 = 2131558434;
            public const int snd_snare_rim_click_02 = 2131558435;
            public const int snd_snare_rim_shot = 2131558436;
            public const int metro_click_2 = 2131558437;
            public const int metronome_bell = 2131558438;
            public const int ping_1 = 2131558439;
            public const int ping_2 = 2131558440;
            public const int shaker = 2131558441;
            public const int snare_drum = 2131558442;
            public const int snare_rim_click_1 = 2131558443;
            public const int snare_rim_click_2 = 2131558444;
            public const int snare_rim_shot = 2131558445;
            public const int snd_bass_drum_01 = 2131558446;
            public const int snd_bass_drum_02 = 2131558447;
            public const int snd_beep = 2131558448;
            public const int snd_bongo_01 = 2131558449;
            public const int snd_bongo_02 = 2131558450;
            public const int snd_castanets = 2131558451;
            public const int snd_clave = 2131558452;
            public const int snd_claves_01 = 2131558453;
            public const int snd_claves_02 = 2131558454;
            public const int snd_click_01 = 2131558455;
            public const int snd_click_02 = 2131558456;
            public const int snd_click_03 = 2131558457;
            public const int snd_click_04 = 2131558458;
            public const int snd_cowbell_01 = 2131558459;
            public const int snd_cowbell_02 = 2131558460;
            public const int snd_cowbell_03 = 2131558461;
            public const int snd_cowbell_04 = 2131558462;
            public const int snd_cowbell_05 = 2131558463;
            public const int snd_cowbell_06 = 2131558464;
            public const int snd_hihat_01 = 2131558465;
            public const int snd_hihat_02 = 2131558466;
            public const int snd_hihat_03 = 2131558467;
            public const int snd_hihat_open = 2131558468;
            public const int snd_maracas = 2131558469;
            public const int snd_metro_click_01 = 2131558470;
            public const int snd_metro_click_02 = 2131558471;
            public const int snd_metronome_bell = 2131558472;
            public const int snd_ping_01 = 2131558473;
            public const int snd_ping_02 = 2131558474;
            public const int snd_shaker = 2131558475;
            public const int snd_snare = 2131558476;
            public const int snd_stick_01 = 2131558477;
            public const int snd_stick_02 = 2131558478;
            public const int snd_stick_03 = 2131558479;
            public const int snd_stick_04 = 2131558480;
            public const int snd_tambourine = 2131558481;
            public const int snd_triangle = 2131558482;
            public const int snd_woodblock_01 = 2131558483;
            public const int snd_woodblock_02 = 2131558484;
            public const int snd_woodblock_03 = 2131558485;
            public const int stick_1 = 2131558486;
            public const int stick_2 = 2131558487;
            public const int stick_3 = 2131558488;
            public const int stick_4 = 2131558489;
            public const int tambourine = 2131558490;
            public const int triangle = 2131558491;
            public const int woodblock_1 = 2131558492;
            public const int woodblock_2 = 2131558493;
            public const int woodblock_3 = 2131558494;
            
            private Raw() {
            }
        }
    }
}
#pragma warning restore 1591
