using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MathcadFileAccess.Tests
{
    [Collection("Working directory")]
    public class SoundTests : WorksheetTest
    {
        /// <summary>
        /// Writes a WAV file of 8000 frames a second beside the worksheet.
        /// </summary>
        private void SaveWav(string name, ushort format, ushort channels, ushort bits, byte[] samples)
        {
            // BinaryWriter writes little-endian, as the WAV format requires; the header is the
            // usual 44 bytes with one fmt and one data chunk.
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, name))))
            {
                // Bytes per frame: 2 channels of 16 bits give 4.
                ushort blockAlign = (ushort)(channels * bits / 8);
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after its first 8 bytes: the 36 remaining header
                // bytes plus the samples.
                writer.Write(36 + samples.Length);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // A PCM fmt chunk is 16 bytes long.
                writer.Write(16);
                writer.Write(format);
                writer.Write(channels);
                writer.Write(8000);
                // Byte rate is frames a second times bytes per frame, for example 8000 × 4 =
                // 32000.
                writer.Write(8000 * blockAlign);
                writer.Write(blockAlign);
                writer.Write(bits);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length);
                writer.Write(samples);
            }
        }

        [Fact]
        public void READWAV_gives_signed_16_24_and_32_bit_and_unsigned_8_bit_samples_a_row_per_frame()
        {
            SaveWav("stereo.wav", 1, 2, 16, new short[] { 1, -2, 300, -400 }.SelectMany(BitConverter.GetBytes).ToArray());
            // Four 16-bit samples over two channels make two frames of two columns.
            Assert.Equal("mat(1,-2,300,-400,2,2)", Host.Call(Sheet, "READWAV", "\"stereo.wav\""));
            SaveWav("mono.wav", 1, 1, 8, new byte[] { 0, 128, 255 });
            // 8-bit samples come back unsigned, 0 to 255.
            Assert.Equal("mat(0,128,255,3,1)", Host.Call(Sheet, "READWAV", "\"mono.wav\""));
            SaveWav("24.wav", 1, 2, 24, new byte[] { 1, 0, 0, 0xfe, 0xff, 0xff, 0, 0, 0x80, 0xff, 0xff, 0x7f });
            // 24-bit samples are sign-extended from their top bit: 00 00 80 gives -8388608 and ff
            // ff 7f gives 8388607.
            Assert.Equal("mat(1,-2,-8388608,8388607,2,2)", Host.Call(Sheet, "READWAV", "\"24.wav\""));
            SaveWav("32.wav", 1, 1, 32, BitConverter.GetBytes(-70000));
            Assert.Equal("mat(-70000,1,1)", Host.Call(Sheet, "READWAV", "\"32.wav\""));
        }

        [Fact]
        public void READWAV_refuses_a_wav_that_is_not_PCM()
        {
            // Format 3 (float) with 8 zero bytes is refused before any sample is read.
            SaveWav("float.wav", 3, 1, 32, new byte[8]);
            Assert.Equal("The WAV file is not PCM format.", Assert.ThrowsAny<Exception>(() => Host.Call(Sheet, "READWAV", "\"float.wav\"")).Message);
        }

        [Fact]
        public void Play_plays_the_samples_to_the_sound_card_and_returns_1()
        {
            // The sound card stand-in writes whole periods of 1/16 s, so the sound lasts two.
            byte[] samples = Enumerable.Range(0, 2000).Select(i => (byte)(i * 7)).ToArray();
            // 2000 bytes of 16-bit mono make 1000 frames, 1/8 s at 8000 a second.
            SaveWav("sound.wav", 1, 1, 16, samples);
            // Any played.raw from an earlier run is removed so the comparison below sees only this
            // play.
            File.Delete("played.raw");
            Assert.Equal("1", Host.Call(Sheet, "Play", "\"sound.wav\""));
            // The sound card stand-in writes played.raw when the finalizer closes the player's device.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The played bytes must equal the file's samples exactly.
            Assert.Equal(samples, File.ReadAllBytes("played.raw"));
            // The missing-file message carries the full path in the worksheet's folder.
            Assert.Equal("File not found: " + Path.Combine(folder, "missing.wav"),
                Assert.ThrowsAny<Exception>(() => Host.Call(Sheet, "Play", "\"missing.wav\"")).Message);
        }
    }
}
