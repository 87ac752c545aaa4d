/*
 * Recognizes C# constructs in a linked chain of source words for the base parser. Each TryParse
 * method inspects CurrentSourceWord. On a match it reports the construct through OpenNamespace,
 * OpenClass, OpenNestedBlock or CloseNestedBlock, moves CurrentSourceWord past what it consumed
 * and returns true; otherwise it returns false and leaves the position unchanged. The comment and
 * string literal methods work on a word passed in instead, marking words as comment or ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Parses C# files
    /// http://msdn.microsoft.com/en-us/library/aa664743(v=VS.71).aspx
    /// http://msdn.microsoft.com/en-us/library/aa664913(v=VS.71).aspx
    /// </summary>
    internal sealed partial class CSharpParser : BaseParser
    {
        #region Implementation

        /// <summary>
        /// Try to parse the current SourceWord as a namespace
        /// </summary>
        protected override bool TryParseCurrentSourceWordAsNamespace()
        {
            if (CurrentSourceWord.value != "namespace")
            {
                return false;
            }

            // Both the name word and the word after it must exist before they are read, or the
            // checks below would dereference null.
            if (CurrentSourceWord.Next == null || CurrentSourceWord.Next.Next == null)
            {
                return false;
            }

            // Only the form "namespace Name {" is accepted, where the name is a single word
            // followed directly by an opening brace.
            if (CurrentSourceWord.Next.Next.value != "{")
            {
                return false;
            }

            OpenNamespace(CurrentSourceWord.Next.ToString());
            // Resumes at the first word inside the brace, so the namespace's opening brace is
            // never also counted as a nested block.
            CurrentSourceWord = CurrentSourceWord.Next.Next.Next;
            return true;
        }

        /// <summary>
        /// Check to see if the SourceWord is a class
        /// </summary>
        protected override bool TryParseCurrentSourceWordAsClass()
        {
            bool isInterface = CurrentSourceWord.value == "interface";

            if (!isInterface && CurrentSourceWord.value != "class")
            {
                return false;
            }

            if (CurrentSourceWord.Previous == null)
            {
                return false;
            }

            // A class or interface keyword must follow some non-blank word, which is where
            // GetModifiers starts reading.
            if (String.IsNullOrWhiteSpace(CurrentSourceWord.Previous.value))
            {
                return false;
            }

            if (CurrentSourceWord.Next == null || CurrentSourceWord.Next.Next == null)
            {
                return false;
            }

            List<string> modifiers = (GetModifiers(CurrentSourceWord.Previous));
            bool isPartial = modifiers.Contains("partial");

            bool publicOrInternal = modifiers.Contains("public");
            bool isAbstract = modifiers.Contains("abstract");
            bool isStatic = modifiers.Contains("static");

            SourceWord constructorWord = CurrentSourceWord.Next.Next;
            // Skips base lists and constraints by scanning forward to the first opening brace, so
            // in "class A : B {" it stops at the brace after B.
            while (constructorWord != null && constructorWord.value != "{")
            {
                constructorWord = constructorWord.Next;
            }

            // With no brace before the end of the words, this is treated as not a class
            // declaration.
            if (constructorWord == null)
            {
                return false;
            }

            OpenClass(isStatic, isAbstract, isInterface, isPartial, CurrentSourceWord.Next.ToString());
            CurrentSourceWord = constructorWord.Next;
            IncludeCanBeFound = false;
            return true;
        }

        
        /// <summary>
        /// Try to parse the current SourceWord as a nested block boundary
        /// </summary>
        protected override bool TryParseCurrentSourceWordAsNestedBlockBoundary()
        {
            // Each brace is reported as it is met so the base parser can track nesting depth.
            if (CurrentSourceWord.value == "{")
            {
                OpenNestedBlock();
                CurrentSourceWord = CurrentSourceWord.Next;
                return true;
            }

            if (CurrentSourceWord.value == "}")
            {
                CloseNestedBlock();
                CurrentSourceWord = CurrentSourceWord.Next;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Try to parse the SourceWord as a multi line comment
        /// </summary>
        protected override bool TryParseSourceWordAsMultiLineComment(SourceWord sourceWord, out int endOfCommentOffset)
        {
            //Setup the outputs
            endOfCommentOffset = 0;

            if (sourceWord.value != "/*")
            {
                return false;
            }

            SourceWord next = sourceWord;

            while (next != null && next.value != "*/")
            {
                next.SetIsComment();
                next = next.Next;
                endOfCommentOffset++;
            }

            if (next != null)
            {
                next.SetIsComment();
                endOfCommentOffset ++;
            }

            return true;
        }

        /// <summary>
        /// Parse the source word as a string literal
        /// </summary>
        protected override void ParseSourceWordAsStringLiteral(SourceWord sourceWord)
        {
            //C# is 2 sets of the same character to the left "" or the single char version '
            if (sourceWord.value != @"""")
            {
                return;
            }

            if (sourceWord.IsComment)
            {
                return;
            }

            // A double quote between two single quotes is a character literal and opens no string.
            if (sourceWord.Previous != null
                && sourceWord.Previous.value == "'"
                && sourceWord.Next != null
                && sourceWord.Next.value == "'")
            {
                return;
            }

            bool isFirstWord = true;
            SourceWord next = sourceWord;

            while (next != null)
            {
                next.SetIsIgnored();

                if (!isFirstWord)
                {
                    // A doubled quote inside the string is stepped over as one unit, so it does
                    // not end the literal.
                    if (next.value == @"""" && next.Next != null && next.Next.value == @"""")
                    {
                        next = next.Next.Next;
                        continue;
                    }

                    // The first word is the opening quote, so only a later quote closes the
                    // literal; with none, marking runs to the end of the words.
                    if (next.ToString() == @"""")
                    {
                        return;
                    }
                }

                next = next.Next;
                isFirstWord = false;
            }
        }

        #endregion Implementation
    }
}
