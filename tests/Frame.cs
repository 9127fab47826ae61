using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

// Every test draws to the one lcd.pbm and reads the one console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The last frame the device stand-in wrote to lcd.pbm.
    /// </summary>
    class Frame
    {
        public const string File = "lcd.pbm";
        private readonly bool[,] lit = new bool[160, 43];

        public Frame()
        {
            string[] tokens = System.IO.File.ReadAllText(File).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "P1", "160", "43" }, tokens.Take(3));
            string bits = string.Concat(tokens.Skip(3));
            for (int i = 0; i < bits.Length; i++)
                lit[i % 160, i / 160] = bits[i] == '1';
        }

        public static void Delete()
        {
            System.IO.File.Delete(File);
        }

        /// <summary>Lit pixels inside the rectangle.</summary>
        public int Lit(Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (lit[x, y]) count++;
            return count;
        }

        public int Lit()
        {
            return Lit(new Rectangle(0, 0, 160, 43));
        }
    }
}
