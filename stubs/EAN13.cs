// Stand-in for the EAN-13 bar code of PDFsharp (PdfSharp.Drawing.BarCodes.EAN13), which the
// served PDFsharp 6.2.4 does not hold. It is a BarCode of that package and draws a real EAN-13:
// guard bars, the left digits in the L and G patterns chosen by the first digit, the right digits
// in the R pattern, and the digits below the bars when TextLocation is Below.
using System;
using System.Linq;

namespace PdfSharp.Drawing.BarCodes
{
    public class EAN13 : BarCode
    {
        private static readonly string[] L = { "0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011" };
        private static readonly string[] Parity = { "LLLLLL", "LLGLGG", "LLGGLG", "LLGGGL", "LGLLGG", "LGGLLG", "LGGGLG", "LGLGLG", "LGLGGL", "LGGLGL" };

        public EAN13() : base("", XSize.Empty, CodeDirection.LeftToRight)
        {
        }

        /// <summary>Twelve digits get their check digit; thirteen are checked. An empty text is no code yet.</summary>
        protected override void CheckCode(string text)
        {
            if (text.Length > 0) Digits(text);
        }

        private static string Digits(string text)
        {
            if ((text.Length != 12 && text.Length != 13) || !text.All(c => c >= '0' && c <= '9'))
                throw new ArgumentException("An EAN-13 code has 12 or 13 digits: " + text);
            int sum = 0;
            for (int i = 0; i < 12; i++)
                sum += (text[i] - '0') * (i % 2 == 0 ? 1 : 3);
            char check = (char)('0' + (10 - sum % 10) % 10);
            if (text.Length == 13 && text[12] != check)
                throw new ArgumentException("The check digit of " + text + " is " + check);
            return text.Substring(0, 12) + check;
        }

        /// <summary>Seven modules of quiet zone hold the first digit, then the 95 modules of the code.</summary>
        protected override void Render(XGraphics gfx, XBrush brush, XFont font, XPoint position)
        {
            string code = Digits(Text);
            string parity = Parity[code[0] - '0'];
            string modules = "101";
            for (int i = 1; i <= 6; i++)
            {
                string l = L[code[i] - '0'];
                modules += parity[i - 1] == 'L' ? l : new string(Invert(l).Reverse().ToArray());
            }
            modules += "01010";
            for (int i = 7; i <= 12; i++)
                modules += Invert(L[code[i] - '0']);
            modules += "101";

            bool below = TextLocation == TextLocation.Below;
            double module = Size.Width / (modules.Length + 7);
            XFont digitsFont = new XFont(font.FontFamily.Name, Math.Min(font.Size, Size.Height * 0.3));
            double textHeight = below ? digitsFont.GetHeight() : 0;
            double barHeight = Size.Height - textHeight;
            for (int m = 0; m < modules.Length; m++)
            {
                if (modules[m] != '1') continue;
                bool guard = m < 3 || (m >= 45 && m < 50) || m >= 92;
                gfx.DrawRectangle(brush, position.X + (7 + m) * module, position.Y, module, guard && below ? barHeight + textHeight / 2 : barHeight);
            }
            if (!below) return;
            double y = position.Y + barHeight;
            gfx.DrawString(code.Substring(0, 1), digitsFont, brush, new XRect(position.X, y, 7 * module, textHeight), XStringFormats.TopCenter);
            gfx.DrawString(code.Substring(1, 6), digitsFont, brush, new XRect(position.X + 10 * module, y, 42 * module, textHeight), XStringFormats.TopCenter);
            gfx.DrawString(code.Substring(7, 6), digitsFont, brush, new XRect(position.X + 57 * module, y, 42 * module, textHeight), XStringFormats.TopCenter);
        }

        private static string Invert(string bits)
        {
            return new string(bits.Select(c => c == '1' ? '0' : '1').ToArray());
        }
    }
}
