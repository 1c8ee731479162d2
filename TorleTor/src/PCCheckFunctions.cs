/*
 * Converts Persian and Arabic text into a single-byte code string for a fixed-width terminal, and
 * formats strings for sending to it. WinToIran first reverses the text with ReverseString, which
 * keeps digit runs in order. It then maps each character through a switch. Letters with several
 * shapes go to the Select and Add helpers, which pick a code point just below a per-letter base.
 * The choice depends on whether the output built so far ends at a word break (IsBlank) and, for
 * some letters, whether the next character is in the shared joining-letter list. Initialize fills
 * that list once under a lock, and WinToIran calls it before any lookup. HighLow turns text into
 * digit pairs, and ReadyMessage fits a line to 16 characters.
 */
using System;
using System.Collections;

namespace TorleTor
{
    public static class PCCheckFunctions
    {
        #region Fields

        /// <summary>
        /// Guards both the one-time filling of the letter list and every lookup in it.
        /// </summary>
        private static object _chasbanLiteralsLock = new object();

        /// <summary>
        /// Letters that join to the following letter; a following one of these selects a connected
        /// shape.
        /// </summary>
        private static ArrayList chasbanLiterals = new ArrayList();

        /// <summary>
        /// Read and set only inside the lock, and never reset, so the list is filled exactly once
        /// for the life of the process.
        /// </summary>
        private static bool _isInitialized;

        #endregion

        #region Methods

        /// <summary>
        /// Called at the start of every WinToIran; after the first call it only takes the lock,
        /// sees the flag and returns.
        /// </summary>
        private static void Initialize()
        {
            lock (_chasbanLiteralsLock)
            {
                // Checked inside the lock so concurrent first calls fill the list only once.
                if (_isInitialized) return;
                // Entries are boxed chars, and ArrayList.Contains compares by value, so a char
                // taken from the sentence matches. The list includes both forms of ک and ی that
                // WinToIran accepts, plus the underscore.
                chasbanLiterals.Add('ب');
                chasbanLiterals.Add('پ');
                chasbanLiterals.Add('ت');
                chasbanLiterals.Add('ث');
                chasbanLiterals.Add('ج');
                chasbanLiterals.Add('چ');
                chasbanLiterals.Add('ح');
                chasbanLiterals.Add('خ');
                chasbanLiterals.Add('س');
                chasbanLiterals.Add('ش');
                chasbanLiterals.Add('ص');
                chasbanLiterals.Add('ض');
                chasbanLiterals.Add('ط');
                chasbanLiterals.Add('ظ');
                chasbanLiterals.Add('ع');
                chasbanLiterals.Add('غ');
                chasbanLiterals.Add('ف');
                chasbanLiterals.Add('ق');
                chasbanLiterals.Add('ك');
                chasbanLiterals.Add('ک');
                chasbanLiterals.Add('گ');
                chasbanLiterals.Add('ل');
                chasbanLiterals.Add('م');
                chasbanLiterals.Add('ن');
                chasbanLiterals.Add('ه');
                chasbanLiterals.Add('ي');
                chasbanLiterals.Add('ی');
                chasbanLiterals.Add('_');
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Only the last character of the output is inspected, so a dropped character such as ؤ
        /// leaves the previous decision in place.
        /// </summary>
        private static bool IsBlank(string text)
        {
            bool isBlank = false;
            // True for empty output or output ending in a space or a converted digit (0x80 to
            // 0x89), meaning the next glyph starts a word.
            if (text == string.Empty || (text != string.Empty && (text[text.Length - 1] == ' ' || (text[text.Length - 1] >= 128 && text[text.Length - 1] <= 137))))
            {
                isBlank = true;
            }
            return isBlank;
        }

        /// <summary>
        /// Reverses the text for right-to-left display but keeps each run of digits in its original
        /// order, e.g. "ab12c" gives "c12ba".
        /// </summary>
        private static string ReverseString(string text)
        {
            bool isNumberValue1 = false;
            int startIndex = 0;
            int numberValue1;
            // Remembers where the current position was before a digit run is consumed, so the run
            // can be copied forward up to this index.
            int i = 0;
            string textOutput = string.Empty;

            if (text == string.Empty) return textOutput;

            for (int ii = (text.Length - 1); ii >= 0; ii--)
            {
                i = ii;
                // Walks left over a run of single digits; a lone sign or space fails int.TryParse,
                // so it does not extend the run.
                while (int.TryParse(text[ii].ToString(), out numberValue1))
                {
                    isNumberValue1 = true;
                    ii--;
                    // Stops at the start of the string so that text[-1] is never read when the
                    // text begins with a digit.
                    if (ii == -1)
                        break;
                }
                if (isNumberValue1)
                {
                    // The inner loop overshot by one onto the non-digit (or to -1), so step back
                    // to the run's first digit. For "ab12c", ii ends at 1 ('b'), becomes 2, and
                    // text[2..3] = "12" is copied. The outer ii-- then resumes at 'b'.
                    ii += 1;
                    startIndex = ii;
                    for (; startIndex <= i; startIndex++)
                    {
                        textOutput += text[startIndex];
                    }
                    isNumberValue1 = false;
                    continue;
                }
                textOutput += text[ii];
            }
            return textOutput;
        }

        /// <summary>
        /// Because the sentence is already reversed, index + 1 is the character that came before
        /// this one in the original text. A joining letter there selects base + 1, e.g. 0x90
        /// becomes 0x91; otherwise the base is kept.
        /// </summary>
        private static string AddAlef(char inputCharacter, string sentence, int index)
        {
            string output = inputCharacter.ToString();

            // Last character has no follower, so the base shape is kept.
            if (sentence.Length <= (index + 1))
            {
                // last character in the given string
                return output;
            }

            // پایدار نبودن. اگر آرایه در حال استفاده باشد، ممکن است خطا بدهد O_o
            lock (_chasbanLiteralsLock)
            if (chasbanLiterals.Contains(sentence[index + 1]))
                output = ((char)(inputCharacter + 1)).ToString();
            return output;
        }

        /// <summary>
        /// Unlike the other selectors, this one ignores the following character and depends only on
        /// IsBlank of the output. With empty output, base 0xFB gives 0xF9; mid-word it stays 0xFB.
        /// </summary>
        private static string Addhe(char inputCharacter, string sentence, int index, string text)
        {
            string output = inputCharacter.ToString();
            if (IsBlank(text))
            {
                // Word-start shape of this letter is two code points below the base.
                output = ((char)(inputCharacter - 2)).ToString();
            }
            else
            {
                output = inputCharacter.ToString();
            }
            return output;
        }

        /// <summary>
        /// At a word break the shape is base - 1, e.g. ب base 0x93 gives 0x92 when the output is
        /// empty or ends in a space. Otherwise the base is returned.
        /// </summary>
        private static string SelectFromTwoShape(char inputCharacter, string text)
        {
            string output = inputCharacter.ToString();
            if (IsBlank(text))
            {
                output = ((char)(inputCharacter - 1)).ToString();
                // This one letter's alternate form is two below the base rather than one.
                if (inputCharacter == 243)//قونژ اصلاح 
                {
                    output = ((char)(inputCharacter - 2)).ToString();
                }
            }
            return output;
        }

        /// <summary>
        /// Chooses one of four codes. At a word break it gives base - 2 before a joining letter,
        /// else base - 3. Mid-word it gives base - 1 before a joining letter, else the base. For ع
        /// (base 0xE4) with empty output and ب next, the result is 0xE2. The length check comes
        /// first so sentence[index + 1] is never read past the end.
        /// </summary>
        private static string SelectFromFourShape(char inputCharacter, string sentence, int index, string text)
        {
            string output = inputCharacter.ToString();
            if (IsBlank(text))
            {
                // پایدار نبودن. اگر آرایه در حال استفاده باشد، ممکن است خطا بدهد O_o
                lock (_chasbanLiteralsLock)
                if ((sentence.Length > (index + 1)) && chasbanLiterals.Contains(sentence[index + 1]))
                {
                    output = ((char)(inputCharacter - 2)).ToString();
                }
                else
                {
                    output = ((char)(inputCharacter - 3)).ToString();
                }
            }
            else
            {
                // پایدار نبودن. اگر آرایه در حال استفاده باشد، ممکن است خطا بدهد O_o
                lock (_chasbanLiteralsLock)
                if ((sentence.Length > (index + 1)) && chasbanLiterals.Contains(sentence[index + 1]))
                {
                    output = ((char)(inputCharacter - 1)).ToString();
                }
                else
                {
                    output = inputCharacter.ToString();
                }
            }
            return output;
        }

        /// <summary>
        /// Chooses base - 2 or base - 1 at a word break, depending on whether a joining letter
        /// follows. Mid-word it always gives the base, whatever follows. For ی (base 0xFE) alone in
        /// the text, the result is 0xFD.
        /// </summary>
        private static string SelectFromThreeShape(char inputCharacter, string sentence, int index, string text)
        {
            string output = inputCharacter.ToString();
            if (IsBlank(text))
            {
                // پایدار نبودن. اگر آرایه در حال استفاده باشد، ممکن است خطا بدهد O_o
                lock (_chasbanLiteralsLock)
                if ((sentence.Length > (index + 1)) && chasbanLiterals.Contains(sentence[index + 1]))
                {
                    output = ((char)(inputCharacter - 2)).ToString();
                }
                else
                {
                    output = ((char)(inputCharacter - 1)).ToString();
                }
            }
            else
            {
                output = inputCharacter.ToString();
            }
            return output;
        }

        /// <summary>
        /// Produces two output characters per input character and returns empty text for empty
        /// input. Only the low byte of each character is used in either mode.
        /// </summary>
        public static string HighLow(string text, bool isMsg)
        {
            int i;
            char chCharacter, chHn, chLn;
            string repalceValue = string.Empty;

            if (text == string.Empty) return repalceValue;

            for (i = 0; i < text.Length; i++)
            {
                chCharacter = text[i];
                if (!isMsg)
                {
                    // Splits the low byte into high and low nibbles and adds 0x30 to each, so
                    // nibbles 10 to 15 become ':' through '?' rather than letters. For 0x9B, 0x90
                    // / 16 = 9 gives '9', and 0xB + 0x30 gives ';', producing "9;".
                    chHn = Convert.ToChar(chCharacter & 0xF0);
                    chHn = Convert.ToChar((chHn / 16) + 0x30);
                    chLn = Convert.ToChar((chCharacter & 0xF) + 0x30);
                    repalceValue += chHn.ToString() + chLn;
                }
                else
                {
                    // Standard lowercase hexadecimal of the low byte: 0x9B gives "9b", and 'A'
                    // gives "41" in both modes.
                    repalceValue += ((byte)chCharacter).ToString("x2");
                }
            }
            return repalceValue;
        }

        /// <summary>
        /// Converts text to the terminal's single-byte code points: reverse for right-to-left, then
        /// pick each letter's shape from the output built so far and, for some letters, the next
        /// input character.
        /// </summary>
        public static string WinToIran(string sentence)
        {
            // Must run before the first helper call, because the helpers look up the
            // joining-letter list without filling it.
            Initialize();
            int i = 0;
            char temp;
            string output = string.Empty;
            // Reversal comes before mapping. Apart from digit runs, the output built so far
            // therefore holds the characters that followed the current one in the original text,
            // and sentence[i + 1] holds the one before it.
            sentence = ReverseString(sentence);
            for (; i < sentence.Length; i++)
            {
                temp = sentence[i];
                switch (temp)
                {
                    // This character is dropped from the output entirely.
                    case 'ؤ'://Space skip bug fix*/
                        continue;
                    // Digits map to 0x80 plus their value, which IsBlank treats as a word break
                    // for the letter that comes next in the output.
                    case '0':
                        output += '\x80';
                        continue;
                    case '1':
                        output += '\x81';
                        continue;
                    case '2':
                        output += '\x82';
                        continue;
                    case '3':
                        output += '\x83';
                        continue;
                    case '4':
                        output += '\x84';
                        continue;
                    case '5':
                        output += '\x85';
                        continue;
                    case '6':
                        output += '\x86';
                        continue;
                    case '7':
                        output += '\x87';
                        continue;
                    case '8':
                        output += '\x88';
                        continue;
                    case '9':
                        output += '\x89';
                        continue;
                    // These letters have a single fixed code and are appended without looking at
                    // neighbours.
                    case 'آ':
                        output += '\x8D';
                        continue;
                    case 'ئ':
                        output += '\x8E';
                        continue;
                    case 'ء':
                        output += '\x8F';
                        continue;
                    // Alef's shape depends on the character before it in the original order, not
                    // on the output, so it is handled by AddAlef with the sentence and index.
                    case 'ا':
                        output += AddAlef('\x90', sentence, i);
                        continue;
                    case 'ب':
                        output += SelectFromTwoShape('\x93', output);
                        continue;
                    case 'پ':
                        output += SelectFromTwoShape('\x95', output);
                        continue;
                    case 'ت':
                        output += SelectFromTwoShape('\x97', output);
                        continue;
                    case 'ث':
                        output += SelectFromTwoShape('\x99', output);
                        continue;
                    case 'ج':
                        output += SelectFromTwoShape('\x9B', output);
                        continue;
                    case 'چ':
                        output += SelectFromTwoShape('\x9D', output);
                        continue;
                    case 'ح':
                        output += SelectFromTwoShape('\x9F', output);
                        continue;
                    case 'خ':
                        output += SelectFromTwoShape('\xA1', output);
                        continue;
                    case 'د':
                        output += '\xA2';
                        continue;
                    case 'ذ':
                        output += '\xA3';
                        continue;
                    case 'ر':
                        output += '\xA4';
                        continue;
                    case 'ز':
                        output += '\xA5';
                        continue;
                    case 'ژ':
                        output += '\xA6';
                        continue;
                    case 'س':
                        output += SelectFromTwoShape('\xA8', output);
                        continue;
                    case 'ش':
                        output += SelectFromTwoShape('\xAA', output);
                        continue;
                    case 'ص':
                        output += SelectFromTwoShape('\xAC', output);
                        continue;
                    case 'ض':
                        output += SelectFromTwoShape('\xAE', output);
                        continue;
                    case 'ط':
                        output += '\xAF';
                        continue;
                    case 'ظ':
                        output += '\xE0';
                        continue;

                    // ع and غ have four shapes, so both context checks are needed; their bases are
                    // four apart (0xE4 and 0xE8).
                    case 'ع':
                        output += SelectFromFourShape('\xE4', sentence, i, output);
                        continue;
                    case 'غ':
                        output += SelectFromFourShape('\xE8', sentence, i, output);
                        continue;
                    case 'ف':
                        output += SelectFromTwoShape('\xEA', output);
                        continue;
                    case 'ق':
                        output += SelectFromTwoShape('\xEC', output);
                        continue;
                    // Both kaf code points share the same base and therefore the same output
                    // shapes.
                    case 'ك':
                        output += SelectFromTwoShape('\xEE', output);
                        continue;
                    case 'ک':
                        output += SelectFromTwoShape('\xEE', output);
                        continue;
                    case 'گ':
                        output += SelectFromTwoShape('\xF0', output);
                        continue;
                    case 'ل':
                        output += SelectFromTwoShape('\xF3', output);
                        continue;
                    case 'م':
                        output += SelectFromTwoShape('\xF5', output);
                        continue;

                    case 'ن':
                        output += SelectFromTwoShape('\xF7', output);
                        continue;
                    case 'و':
                        output += '\xF8';
                        continue;
                    case 'ه':
                        output += Addhe('\xFB', sentence, i, output);
                        continue;
                    // Both yeh code points share the same base and go through the three-shape
                    // selector.
                    case 'ي':
                        output += SelectFromThreeShape('\xFE', sentence, i, output);
                        continue;
                    case 'ی':
                        output += SelectFromThreeShape('\xFE', sentence, i, output);
                        continue;
                }
                // Characters with no mapping are copied unchanged.
                output += sentence[i];
            }
            // Applied to the whole converted string, after mapping, so any 'Ƃ' already present in
            // the input is also turned into 0xEE.
            output = output.Replace('Ƃ', '\xEE');//ک
            return output;
        }

        /// <summary>
        /// Pads or truncates to exactly 16 characters, the terminal line width.
        /// </summary>
        public static string ReadyMessage(string message)
        {
            // Max character is 16
            if (message.Length > 16)
            {
                // Characters beyond the sixteenth are dropped, e.g. a 20-character message keeps
                // its first 16.
                message = message.Substring(0, 16);
            }
            // Pads on the right with spaces, e.g. "abc" gains 13 spaces; a message of exactly 16
            // characters is returned unchanged.
            while (message.Length < 16)
            {
                message += " ";
            }
            return message;
        }

        #endregion
    }
}
