/*
 * Turns a sound key into a byte array in three steps: a switch maps the key to a raw resource and
 * opens its file descriptor, an input stream on that descriptor is copied whole into a
 * MemoryStream, and the result is trimmed by the optional offset. The synchronous and asynchronous
 * paths share the same lookup and differ only in how the copy is awaited. Every lookup reads
 * DroidContextHolder.ContextHolder.FormsContext, so that context must be set before the first
 * call. The class is registered as a Xamarin.Forms dependency, so shared code reaches it through
 * that service lookup.
 */
using Android.Content.Res;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SoundAssetsProvider))]

namespace Welrazo.Droid.PlatformSpecific
{
    /// <summary>
    /// Loads bundled raw sound resources as byte arrays, keyed by the display names used in the
    /// shared code.
    /// </summary>
    public class SoundAssetsProvider : ISoundAssetsProvider
    {
        /// <summary>
        /// readingOffset skips that many leading bytes of the file, e.g. a header; 0 returns the
        /// whole file.
        /// </summary>
        public byte[] ReadSoundAsset(string soundKey, int readingOffset = 0)
        {
            // Throws ArgumentException for an unknown key before any stream is opened.
            var soundFd = OpenMetronomeSoundFileDescriptor(soundKey);

            // Declared outside the using block so the stream is disposed before the result is
            // returned.
            byte[] bytes = null;
            // The stream is disposed when the block ends, even if copying or trimming throws.
            using (Stream inputStream = soundFd.CreateInputStream())
            {
                // The offset is passed through unchanged; only GetByteArray decides whether any
                // trimming happens.
                bytes = GetByteArray(inputStream, readingOffset);
            }

            // With an offset of zero this is the array from MemoryStream.ToArray, a new copy, so
            // changing it does not touch the resource.
            return bytes;
        }

        /// <summary>
        /// Same as ReadSoundAsset but copies asynchronously; ConfigureAwait(false) lets it continue
        /// off the calling context.
        /// </summary>
        public async Task<byte[]> ReadSoundAssetAsync(string soundKey, int readingOffset = 0)
        {
            // Because this method is async, an unknown key's ArgumentException is stored in the
            // returned Task and surfaces when the Task is awaited, not when the method is called.
            var soundFd = OpenMetronomeSoundFileDescriptor(soundKey);
            
            byte[] bytes = null;
            // Disposal waits until the awaited copy has finished and may run on a pool thread.
            using (Stream inputStream = soundFd.CreateInputStream())
            {
                // GetByteArrayAsync also awaits with ConfigureAwait(false), so neither await
                // resumes on the caller's context.
                bytes = await GetByteArrayAsync(inputStream, readingOffset).ConfigureAwait(false);
            }

            return bytes;
        }


        /// <summary>
        /// Maps each sound key to its raw resource. Keys must match the shared list exactly,
        /// including case and spaces. Some keys point at resources whose names differ from the key
        /// numbering, so renaming a resource needs the matching case changed here. Adding a sound
        /// means adding the file under raw and a case here; otherwise the default throws.
        /// </summary>
        private AssetFileDescriptor OpenMetronomeSoundFileDescriptor(string soundKey)
        {
            // The match is exact and case-sensitive. A null key matches no case, reaches the
            // default and throws.
            switch (soundKey)
            {
                // Each call opens a fresh descriptor on the app's raw resources. Nothing is
                // cached, so repeated reads of one key open the resource again.
                case "Bass Drum 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.bass_drum_01);
                case "Bass Drum 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.bass_drum_02);
                case "Beep": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.beep);
                case "Bongo 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.bongo_01);
                case "Bongo 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.bongo_02); 
                case "Castanets": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.castanets); 
                case "Clave": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.clave); 
                case "Claves 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.claves_01); 
                case "Claves 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.claves_02); 
                case "Click 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_01); 
                case "Click 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_02); 
                case "Click 03": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_03); 
                case "Click 04": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_04); 
                case "Click 05": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_05); 
                // "Click 06" opens click_1 rather than a click_06 resource, so renaming click_1
                // means changing this case.
                case "Click 06": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_1); 
                case "Click 07": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_07); 
                // "Click 08" likewise opens click_1_high_pitch, not a numbered click resource.
                case "Click 08": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.click_1_high_pitch); 
                case "Cowbell 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_01); 
                case "Cowbell 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_02); 
                case "Cowbell 03": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_03); 
                case "Cowbell 04": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_04); 
                case "Cowbell 05": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_05); 
                case "Cowbell 06": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.cowbell_06); 
                // From here on, two-digit keys map to single-digit resources. For example, "Snare
                // rim click 01" opens snare_rim_click_1, and the Hi-Hat, Metro Click, Ping, Stick
                // and Woodblock keys follow the same pattern.
                case "Snare rim click 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.snare_rim_click_1); 
                case "Snare rim click 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.snare_rim_click_2); 
                case "Snare rim shot": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.snare_rim_shot); 
                case "Snare drum": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.snare_drum); 
                case "Triangle": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.triangle); 
                // The key keeps its capital letters and hyphen, "Hi-Hat 01", while the resource is
                // hi_hat_1. The key text must match the shared list exactly, not the resource
                // name.
                case "Hi-Hat 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.hi_hat_1); 
                case "Hi-Hat 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.hi_hat_2); 
                case "Hi-Hat 03": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.hi_hat_3); 
                case "Hi-Hat Open": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.hi_hat_open); 
                case "Maracas": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.maracas); 
                case "Metro Click 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.metro_click_1); 
                case "Metro Click 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.metro_click_2); 
                case "Metronome Bell": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.metronome_bell); 
                case "Ping 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.ping_1); 
                case "Ping 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.ping_2); 
                case "Shaker": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.shaker); 
                case "Stick 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.stick_1); 
                case "Stick 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.stick_2); 
                case "Stick 03": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.stick_3); 
                case "Stick 04": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.stick_4); 
                case "Tambourine": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.tambourine); 
                case "Woodblock 01": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.woodblock_1); 
                case "Woodblock 02": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.woodblock_2); 
                case "Woodblock 03": return DroidContextHolder.ContextHolder.FormsContext.Resources.OpenRawResourceFd(Resource.Raw.woodblock_3);
                // The message carries only the unknown key.
                default: throw new ArgumentException(soundKey);
            }
        }

        /// <summary>
        /// Copies the full stream into memory before trimming, so the whole file is held at once.
        /// </summary>
        private byte[] GetByteArray(Stream stream, int offset)
        {
            // Assigned only after ToArray, so the MemoryStream can be disposed before trimming.
            byte[] bytes = null;
            // The MemoryStream grows as data arrives because the source length is never read up
            // front.
            using (MemoryStream ms = new MemoryStream())
            {
                // CopyTo reads from the stream's current position to its end. The offset is not
                // applied by seeking, so the skipped leading bytes are still read and then
                // dropped.
                stream.CopyTo(ms);
                // ToArray copies only the bytes written, up to the stream's Length, not its spare
                // internal capacity.
                bytes = ms.ToArray();
            }

            // An offset of zero returns the buffer untouched; any other value goes through
            // RecreateFromIndices from offset to the end.
            return offset == 0 ? bytes : bytes.RecreateFromIndices(offset, bytes.Length);
        }

        /// <summary>
        /// Asynchronous twin of GetByteArray. The caller still owns and disposes the source stream.
        /// </summary>
        private async Task<byte[]> GetByteArrayAsync(Stream stream, int offset)
        {
            byte[] bytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // After this await, ToArray and the trimming may run on a pool thread, because the
                // captured context is not restored.
                await stream.CopyToAsync(ms).ConfigureAwait(false);
                bytes = ms.ToArray();
            }

            // Same trimming rule as the synchronous version.
            return offset == 0 ? bytes : bytes.RecreateFromIndices(offset, bytes.Length);
        }
    }
}
