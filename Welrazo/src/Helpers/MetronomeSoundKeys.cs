/*
 * Holds the string keys naming the built-in metronome sounds, from bass drums and clicks to
 * cowbells, hi-hats and woodblocks. The key values contain spaces and numbering, and they do not
 * always match the constant names, so referring to the constants avoids mistyped keys.
 */
namespace Welrazo.Helpers
{
    public static class MetronomeSoundKeys
    {
        public const string BassDrum01 = "Bass Drum 01";
        public const string BassDrum02 = "Bass Drum 02"; 
        public const string Beep = "Beep"; 
        public const string Bongo01 = "Bongo 01"; 
        public const string Bongo02 = "Bongo 02"; 
        public const string Castanets = "Castanets"; 
        public const string Clave = "Clave";
        public const string Claves01 = "Claves 01"; 
        public const string Claves02 = "Claves 02"; 
        public const string Click01 = "Click 01"; 
        public const string Click02 = "Click 02"; 
        public const string Click03 = "Click 03"; 
        public const string Click04 = "Click 04"; 
        /// <summary>
        /// AccentOld, HelperOld and their Quiet forms are Click 05 to Click 08, continuing the
        /// click numbering after Click04, so their keys do not mention accent or helper.
        /// </summary>
        public const string AccentOld = "Click 05";
        public const string HelperOld = "Click 06";
        public const string AccentOldQuiet = "Click 07";
        public const string HelperOldQuiet = "Click 08";
        public const string Cowbell01 = "Cowbell 01";
        public const string Cowbell02 = "Cowbell 02";
        public const string Cowbell03 = "Cowbell 03";
        public const string Cowbell04 = "Cowbell 04";
        /// <summary>
        /// CowbellOld and CowbellOldQuiet take the numbers 05 and 06 after Cowbell04.
        /// </summary>
        public const string CowbellOld = "Cowbell 05";
        public const string CowbellOldQuiet = "Cowbell 06";
        /// <summary>
        /// The snare keys use lower-case words, and SnareHit's key is Snare drum, so ordinal
        /// lookups must match these exact strings.
        /// </summary>
        public const string RimClick01 = "Snare rim click 01"; 
        public const string RimClick02 = "Snare rim click 02"; 
        public const string RimShot = "Snare rim shot"; 
        public const string SnareHit = "Snare drum"; 
        public const string Triangle = "Triangle"; 
        /// <summary>
        /// The hi-hat keys are spelled Hi-Hat, with a hyphen, unlike the Hihat identifiers.
        /// </summary>
        public const string Hihat01 = "Hi-Hat 01"; 
        public const string Hihat02 = "Hi-Hat 02"; 
        public const string Hihat03 = "Hi-Hat 03"; 
        public const string HihatOpen = "Hi-Hat Open"; 
        public const string Maracas = "Maracas"; 
        public const string MetroClick01 = "Metro Click 01"; 
        public const string MetroClick02 = "Metro Click 02"; 
        public const string MetronomeBell = "Metronome Bell"; 
        public const string Ping01 = "Ping 01"; 
        public const string Ping02 = "Ping 02"; 
        public const string Shaker = "Shaker"; 
        public const string Stick01 = "Stick 01"; 
        public const string Stick02 = "Stick 02"; 
        public const string Stick03 = "Stick 03"; 
        public const string Stick04 = "Stick 04"; 
        public const string Tambourine = "Tambourine";
        public const string Woodblock01 = "Woodblock 01";
        public const string Woodblock02 = "Woodblock 02";
        public const string Woodblock03 = "Woodblock 03";
    }
}
