/*
 * Recognises a property or indexer declaration at the current word of the linked word list,
 * records it through AddProperty or AddIndexer, and moves CurrentSourceWord past its body. In the
 * indexer case the current word must equal a fixed marker text; otherwise it must be a name that
 * is neither a keyword nor an operator. Modifiers are read two words back and the type one word
 * back, and then the accessor body is scanned with a nesting counter. Any mismatch returns false
 * and leaves CurrentSourceWord untouched, so the caller can try another kind of member at the same
 * word.
 */
using System;
using System.Linq;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Parses a .cs file
    /// </summary>
    internal sealed partial class CSharpParser : BaseParser
    {
        /// <summary>
        /// Parses the current Sourceword as either a Property or Indexer
        /// </summary>
        protected override bool TryParseCurrentSourceWordAsProperty()
        {
            var isIndexer = false;

            // The indexer case needs two words before it and a fixed text right after it; these
            // null checks keep the later Previous.Previous and Next.Next reads from throwing.
            if (CurrentSourceWord.Text == PropertyInfo.GetNotObfuscatedString(872005550, 11, 'S', 3))
            {
                if (CurrentSourceWord.Previous == null)
                {
                    return false;
                }

                if (CurrentSourceWord.Previous.Previous == null)
                {
                    return false;
                }

                if (CurrentSourceWord.Next == null)
                {
                    return false;
                }

                if (CurrentSourceWord.Next.Text != PropertyInfo.GetNotObfuscatedString(872003436, 11, 'E', 1))
                {
                    return false;
                }

                isIndexer = true;
            }
            else
            {
                // A word found in either the keyword set or the operator and punctuator set cannot
                // be a property name, so the attempt ends early.
                if (_keywords.Contains(CurrentSourceWord.Text))
                {
                    return false;
                }

                if (_operatorsAndPunctuators.Contains(CurrentSourceWord.Text))
                {
                    return false;
                }

                if (CurrentSourceWord.Previous == null)
                {
                    return false;
                }

                if (CurrentSourceWord.Previous.Previous == null)
                {
                    return false;
                }

                if (CurrentSourceWord.Next == null)
                {
                    return false;
                }

                // Only one fixed text is accepted after the name, which separates this declaration
                // from other members that begin with the same words.
                if (CurrentSourceWord.Next.Text != PropertyInfo.GetNotObfuscatedString(872003571, 11, 'y', 7))
                {
                    return false;
                }
            }

            // Modifiers are read from the word before the type. One fixed modifier is required,
            // but the check is skipped inside an interface.
            var mods = GetModifiers(CurrentSourceWord.Previous.Previous);

            if (!mods.Contains(PropertyInfo.GetNotObfuscatedString(872005334, 5, 'Å', 6)) && !CurrentClassIsInterface)
            {
                return false;
            }

            var isStatic = mods.Contains(PropertyInfo.GetNotObfuscatedString(872005133, 7, '¦', 7));

            // An indexer that carries the static modifier is rejected.
            if (isIndexer && isStatic)
            {
                return false;
            }

            // GetTypeBackwards starts at the word before the name; the body scan starts two words
            // after the name, past the fixed text that follows it.
            var type = GetTypeBackwards(CurrentSourceWord.Previous);
            var fromWord = CurrentSourceWord.Next.Next;

            string s = null;

            if (isIndexer)
            {
                // GetParametersString moves fromWord by ref over the parameter list. fromWord must
                // then sit on a fixed closing text, and it is stepped one word past it so the body
                // scan starts at the same point as in the property case.
                s = GetParametersString(ref fromWord, PropertyInfo.GetNotObfuscatedString(872003451, 2, 'X', 0));

                if (fromWord == null)
                {
                    return false;
                }

                if (fromWord.Text != PropertyInfo.GetNotObfuscatedString(872003570, 11, 'j', 6))
                {
                    return false;
                }

                fromWord = fromWord.Next;
            }

            // The parameter text decides the indexer kind; a result of None means the declaration
            // is dropped.
            var indexer = isIndexer ? GetIndexerType(s) : IndexerType.None;

            if (isIndexer && indexer == IndexerType.None)
            {
                return false;
            }

            var hasGetter = false;
            var hasSetter = false;
            // depth starts at 1 because the opening text has already been passed; each fixed open
            // text raises it and each fixed close text lowers it.
            var depth = 1;

            while (true)
            {
                // The null check runs before the depth check, so the loop stops on the word after
                // the final close. Example: for the words A, close, X, depth reaches 0 at close
                // and the loop breaks with fromWord on X. If the body closes at the very end of
                // the source, fromWord is null and the method returns false.
                if (fromWord == null)
                {
                    return false;
                }

                if (depth == 0)
                {
                    break;
                }

                var previousText = fromWord.Previous.Text;
                var text = fromWord.Text;

                // An accessor word counts unless the word before it is one of three fixed texts;
                // an accessor after any of those words is not recorded.
                if (text == PropertyInfo.GetNotObfuscatedString(872005600, 10, '\u0089', 2))
                {
                    if (previousText != PropertyInfo.GetNotObfuscatedString(872005416, 13, '£', 6)
                        && previousText != PropertyInfo.GetNotObfuscatedString(872005454, 4, 'P', 1)
                        && previousText != PropertyInfo.GetNotObfuscatedString(872005483, 2, '&', 7))
                    {
                        hasGetter = true;
                    }
                }
                else if (text == PropertyInfo.GetNotObfuscatedString(872005390, 12, 'À', 6))
                {
                    if (previousText != PropertyInfo.GetNotObfuscatedString(872005423, 5, 'Õ', 1)
                        && previousText != PropertyInfo.GetNotObfuscatedString(872005447, 6, '%', 8)
                        && previousText != PropertyInfo.GetNotObfuscatedString(872005481, 4, '\u0092', 5))
                    {
                        hasSetter = true;
                    }
                }
                else if (text == PropertyInfo.GetNotObfuscatedString(872003574, 12, 'B', 2))
                {
                    depth++;
                }
                else if (text == PropertyInfo.GetNotObfuscatedString(872003330, 1, 's', 3))
                {
                    depth--;
                }

                fromWord = fromWord.Next;
            }

            // A body that has neither accessor is not recorded.
            if (!hasGetter && !hasSetter)
            {
                return false;
            }

            if (isIndexer)
            {
                //Indexer
                var declaration = string.Format(PropertyInfo.GetNotObfuscatedString(872005491, 3, 'Ó', 4), type, s);
                // The declaration joins the type and the parameter text, and the parameters string
                // reuses the same text. Only an Integer indexer gets a default index; every other
                // kind passes null.
                var parameters = string.Format(PropertyInfo.GetNotObfuscatedString(872004741, 1, '\u0015', 4), s);
                string defaultIndex = null;

                if (indexer == IndexerType.Integer)
                {
                    defaultIndex = PropertyInfo.GetNotObfuscatedString(872004782, 6, 'ò', 7);
                }

                AddIndexer(indexer, null, type, declaration, parameters, defaultIndex, hasGetter, hasSetter);
            }
            else
            {
                // For a property, the name is the current word itself.
                var propertyName = CurrentSourceWord.ToString();
                var declaration = string.Format(PropertyInfo.GetNotObfuscatedString(872003087, 10, 'à', 4), type, propertyName);

                AddProperty(isStatic, propertyName, type, declaration, hasGetter, hasSetter);
            }

            // Leaves the parser on the word after the body, so the next parse step does not see
            // the accessors again.
            CurrentSourceWord = fromWord;

            return true;
        }
    }
}
