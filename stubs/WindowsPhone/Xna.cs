// Stand-in for the Windows Phone 8 platform (XNA's timer and sound effects): the speaker is a
// stand-in that prints one line for each sound heard. See README.md.
using System;
using System.IO;
using System.Text;
using System.Windows.Threading;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// In this stub each frame comes from a DispatcherTimer on the dispatcher, not from the XNA
    /// game loop.
    /// </summary>
    public sealed class GameTimer
    {
        // The phone's frame rate, 30 a second.
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1d / 30) };

        public GameTimer()
        {
            _timer.Tick += (sender, e) => FrameAction?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> FrameAction;

        public void Start()
        {
            _timer.Start();
        }
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Nothing to pump: the stand-in speaker sounds at Play.
        /// </summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class SoundEffect
    {
        public TimeSpan Duration { get; }

        private SoundEffect(TimeSpan duration)
        {
            Duration = duration;
        }

        /// <summary>
        /// Reads a PCM RIFF/WAVE stream; anything else throws.
        /// </summary>
        public static SoundEffect FromStream(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.ASCII);
            if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                throw new ArgumentException("Not a RIFF/WAVE stream.");
            int format = 0, bytesPerSecond = 0;
            string chunk;
            while ((chunk = new string(reader.ReadChars(4))) != "data")
            {
                int size = reader.ReadInt32();
                byte[] data = reader.ReadBytes(size + size % 2);
                if (data.Length < size) throw new EndOfStreamException();
                if (chunk == "fmt ")
                {
                    format = BitConverter.ToInt16(data, 0);
                    bytesPerSecond = BitConverter.ToInt32(data, 8);
                }
            }
            int dataSize = reader.ReadInt32();
            if (format != 1 || bytesPerSecond <= 0) throw new ArgumentException("Not a PCM wave.");
            if (reader.ReadBytes(dataSize).Length < dataSize) throw new EndOfStreamException();
            return new SoundEffect(TimeSpan.FromSeconds((double)dataSize / bytesPerSecond));
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }
    }

    public sealed class SoundEffectInstance
    {
        private readonly SoundEffect _effect;

        internal SoundEffectInstance(SoundEffect effect)
        {
            _effect = effect;
        }

        public float Volume { get; set; } = 1;

        /// <summary>
        /// Always false in this stub, which has no Dispose; the XNA instance reports true once it
        /// is disposed.
        /// </summary>
        public bool IsDisposed => false;

        public void Play()
        {
            // Prints a line with the click's length, volume and clock time instead of sounding,
            // and prints nothing at volume 0 or below.
            if (Volume > 0)
                Console.WriteLine(FormattableString.Invariant(
                    $"speaker: {_effect.Duration.TotalMilliseconds:0} ms click, volume {Volume:0.##} (at {Dispatcher.Clock.ElapsedMilliseconds} ms)"));
        }
    }
}
