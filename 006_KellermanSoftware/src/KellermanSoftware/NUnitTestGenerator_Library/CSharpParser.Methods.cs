/*
 * Recognizes a method or operator declaration at the current source word, records it through
 * AddMethod and moves the parser past it. It first rejects words that cannot name a method, then
 * reads the modifiers and return type backwards, and builds the signature forwards through the
 * generic arguments, the parameters and any where clause. A member without a body is accepted only
 * when it is abstract or belongs to an interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// This class will allow access to source code in a C# object
    /// </summary>
    internal sealed partial class CSharpParser : BaseParser
    {
        protected override bool TryParseCurrentSourceWordAsMethod()
        {
            string currentWord = CurrentSourceWord.ToString();
            string lastWord = CurrentSourceWord.Previous != null ? CurrentSourceWord.Previous.ToString() : null;

            if (_keywords.Contains(currentWord) && currentWord != "operator")
                return false;

            if (_operatorsAndPunctuators.Contains(currentWord))
                return false;

            if (currentWord.StartsWith("#"))
                return false;

            if (CurrentSourceWord.Previous == null)
                return false;

            // ">" and "]" may come before the name because a return type can end with generic
            // arguments or array brackets, as in List<int> Foo( or int[] Foo(.
            if (_operatorsAndPunctuators.Contains(lastWord) && lastWord != ">" && lastWord != "]")
                return false;

            if (lastWord == "new")
                return false;

            if (CurrentSourceWord.Next == null)
                return false;

            // Previous is the last word of the return type, so modifiers are read starting one
            // word further back.
            List<string> modifiers = GetModifiers(CurrentSourceWord.Previous.Previous);
            bool isPublic;

            if (!CheckAccessModifiers(modifiers, out isPublic))
            {
                return false;
            }

            bool isStatic = modifiers.Contains("static");
            bool isAbstract = modifiers.Contains("abstract");
            string returnType = GetTypeBackwards(CurrentSourceWord.Previous);
            string name = CurrentSourceWord.ToString();
            string signature = string.Concat(returnType, " ", name);

            SourceWord next = CurrentSourceWord.Next;

            // For an operator, the symbol after the keyword joins the name, so "operator +"
            // becomes the name.
            if (name == "operator")
            {
                if (next == null)
                    return false;

                name += " " + next.ToString();
                signature += " " + next.ToString();

                next = next.Next;

                if (next == null)
                    return false;

                // A second word before "(" is appended without a space, so a symbol split over two
                // words is joined.
                if (next.ToString() != "(")
                {
                    name += next.ToString();
                    signature += next.ToString();
                    next = next.Next;
                }
            }

            //Handle generic type like KeyValuePair<int, int>
            signature += GetGenericTypeParametersString(ref next);

            if (next == null || next.ToString() != "(")
                return false;

            next = next.Next;
            // GetParametersString advances next through the ref argument to the word after the
            // closing parenthesis.
            string parametersString = GetParametersString(ref next, ")");
            signature += "(" + parametersString;

            // A where clause is copied into the signature up to the body or semicolon. Commas and
            // angle brackets are attached without a space.
            if (next != null && next.ToString() == "where")
            {
                while (next != null && next.ToString() != "{" && next.ToString() != ";")
                {
                    string word = next.ToString();
                    signature += word == "," || word == "<" || word == ">" ? word : " " + word;
                    next = next.Next;
                }
            }
            else if (next == null || next.ToString() != "{")
            {
                if (!isAbstract && !CurrentClassIsInterface)
                    return false;
            }

            var parameters = GetParameters(parametersString);

            // GetOperatorType receives name by ref, so it may rewrite the name.
            OperatorType st = name.Contains("operator") ? GetOperatorType(ref name, parameters) : OperatorType.None;

            // A void return type is stored as null.
            AddMethod(isStatic, isPublic, name, returnType == "void" ? null : returnType,
                signature, st, parameters);

            if (!isAbstract && !CurrentClassIsInterface)
            {
                // This skips the opening brace and counts nesting. For "{ if (x) { } }" the depth
                // goes 1, 2, 1, 0, and the loop stops one word after the matching brace.
                next = next.Next;
                int depth = 1;

                while (next != null && depth != 0)
                {
                    switch (next.ToString())
                    {
                        case "{":
                            depth++;
                            break;
                        case "}":
                            depth--;
                            break;
                    }

                    next = next.Next;
                }
            }

            // Parsing resumes at next, which is after the body, or at the "{" or ";" for members
            // without a body.
            CurrentSourceWord = next;
            return true;
        }
    }
}
