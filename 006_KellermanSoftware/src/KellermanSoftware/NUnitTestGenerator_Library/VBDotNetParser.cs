//http://en.wikipedia.org/wiki/Visual_Basic_.NET
namespace KellermanSoftware.NUnitTestGenerator_Library
{
   using System.Collections.Generic;
   using System.Text;
   using System.Xml.Linq;

   /// <summary>
   /// This class is for parsing VB.Net source files.
   /// </summary>
   internal sealed class VBDotNetParser : BaseParser
   {
      /// <summary>
      /// Passes the three flags to the base parser; CheckAccessModifiers reads them back through
      /// ProcessProtectedMethods, ProcessPrivateMethods and ProcessInternalMethods to decide
      /// whether Protected, Private or Friend methods are recorded.
      /// </summary>
      public VBDotNetParser(bool processInternalMethods, bool processProtectedMethods, bool processPrivateMethods)
         : base(processInternalMethods, processProtectedMethods, processPrivateMethods)
      {
      }

      public override string SourceExtension
      {
         get { return ".vb"; }
      }

      public override string ProjectExtension
      {
         get { return ".vbproj"; }
      }

      public override string SingleLineComment
      {
         get { return "'"; }
      }

      public override string ClassDefinition
      {
         get { return "Public Class "; }
      }

      public override string ExpectedDefinition
      {
         // Composes a VB declaration from the TemplateConstants values, so the result has the
         // shape Dim expected As <ReturnType value> = <ExpectedReturn value>.
         get { return string.Format("Dim expected As {0} = {1}", TemplateConstants.ReturnType, TemplateConstants.ExpectedReturn); }
      }

      public override string ResultsDefinition
      {
         // Same shape without an initializer; GetCallViaReflection prefixes this text to the
         // Invoke call and then appends " = ", giving Dim <Results value> As <ReturnType value> =
         // methodInfo.Invoke(...).
         get { return string.Format("Dim {0} As {1}", TemplateConstants.Results, TemplateConstants.ReturnType); }
      }

      public override string Terminator
      {
         // VB statements end at the line break, so nothing is appended after a generated
         // statement.
         get { return string.Empty; }
      }

      protected override bool SupportMultiLineComment
      {
         // VB has only line comments; this pairs with TryParseSourceWordAsMultiLineComment, which
         // never reports a block comment.
         get { return false; }
      }

      protected override string SummaryComment
      {
         // Three apostrophes start a VB XML documentation comment line, as opposed to the single
         // apostrophe of SingleLineComment.
         get { return "'''"; }
      }

      protected override string[] SplitWords
      {
         get
         {
            // These punctuation marks are the words that the parsing code below compares against
            // on their own, for example "(" and ")" in GetParametersString and the quote in
            // ParseSourceWordAsStringLiteral.
            return new[]
            {
               ",", "<", ">", "(", ")", "\""
            };
         }
      }

      protected override string[] JoinWords
      {
         get { return new[] { "." }; }
      }

      protected override string[] IgnoredWords
      {
         get { return new[] { ":" }; }
      }

      public override string GetStartOfRegion(string name)
      {
         // For the name Tests this gives #Region "Tests"; the name is inserted as is, with no
         // escaping of quotes.
         return "#Region \"" + name + "\"";
      }

      public override string GetEndOfRegion(string comments)
      {
         // Null or empty comments give a bare #End Region; otherwise the text follows as a VB
         // comment, so "Tests" gives #End Region 'Tests.
         if (string.IsNullOrEmpty(comments))
         {
            return "#End Region";
         }
         return string.Format("#End Region '{0}", comments);
      }

      public override string ProcessConstLine(string sourceLine, string type, bool deleteConst = false)
      {
         // Splits on single spaces, so a run of spaces yields empty tokens that still count toward
         // the indexes used below.
         string[] s = sourceLine.Split(' ');

         // Fewer than four tokens cannot hold the modifier, Const keyword, name and type, so the
         // line is returned untouched.
         if (s.Length < 4)
         {
            return sourceLine;
         }

         // Only the first token is replaced, and only when the third token is Const: it becomes
         // "Public Shared" when deleteConst is false and CheckSupportConst accepts the type,
         // otherwise "Private Shared"; every other token is rejoined with single spaces.
         if (s[2].Equals("Const", Comparison))
         {
            s[0] = !deleteConst && CheckSupportConst(type) ? "Public Shared" : "Private Shared";
         }

         return string.Join(" ", s);
      }

      /// <summary>
      /// Get the line of code that will call a method using reflection.
      /// </summary>
      /// <param name="className">Class that contains the method</param>
      /// <param name="classLocalVariable">variable name of the instantiated object</param>
      /// <param name="methodName">Name of the method to test</param>
      /// <param name="isStaticMethod">Indicates whether the method is static</param>
      /// <param name="parameters">parameters of the method being tested</param>
      /// <param name="hasReturn">True if the method returns a value</param>
      /// <returns>The code that calls the method</returns>
      public override string GetCallViaReflection(string className, string classLocalVariable, string methodName, bool isStaticMethod, string parameters, bool hasReturn)
      {
         // The generated lookup passes Public, NonPublic, Instance and Static binding flags, so
         // the method is found by name whatever its visibility and whether or not it is shared.
         StringBuilder s = new StringBuilder();
         s.Append("Dim methodInfo As System.Reflection.MethodInfo =");
         s.Append(string.Empty.PadLeft(4, ' '));
         s.AppendFormat("GetType({0}).GetMethod(\"{1}\", System.Reflection.BindingFlags.Public Or System.Reflection.BindingFlags.NonPublic Or System.Reflection.BindingFlags.Instance Or System.Reflection.BindingFlags.Static)", className, methodName);
         s.AppendLine();
         // After the line break the eight-space indent applies only to the comment line; the lines
         // that follow are joined with bare \r\n and get no indent.
         s.Append(string.Empty.PadLeft(8, ' '));
         s.Append("' Call the method using reflection\r\n");

         // A shared method is invoked with Nothing as the target; otherwise the generated code
         // first creates an instance with an empty constructor call, so the tested class must be
         // constructible that way.
         if (isStaticMethod)
         {
            s.Append("' The method is shared, so no instance is needed\r\n");
            if (hasReturn)
            {
               // Only a method with a return value gets a results declaration in front of the
               // Invoke call; otherwise the call stands alone as a statement.
               s.AppendFormat("{0} = ", ResultsDefinition);
            }
            s.Append("methodInfo.Invoke(Nothing, ");
         }
         else
         {
            s.Append("' Create the instance to call the method on\r\n");
            s.AppendFormat("Dim {0} As New {1}()", classLocalVariable, className);
            s.AppendLine();
            if (hasReturn)
            {
               s.AppendFormat("{0} = ", ResultsDefinition);
            }
            s.AppendFormat("methodInfo.Invoke({0}, ", classLocalVariable);
         }

         // Null or empty parameters pass Nothing as the argument array; otherwise they are wrapped
         // in an object array, the doubled braces in the format being literal braces, so "a, b"
         // gives New Object() {a, b}).
         if (string.IsNullOrEmpty(parameters))
         {
            s.Append("Nothing)");
         }
         else
         {
            s.AppendFormat("New Object() {{{0}}})", parameters);
         }

         return s.ToString();
      }

      /// <summary>
      /// Get the operator that can be called for a operator method
      /// </summary>
      /// <param name="method"></param>
      /// <param name="variable">The first variable name to use</param>
      /// <returns>The operator syntax to use</returns>
      public override string GetOperatorCall(MethodInfo method, string variable)
      {
         // Each case builds a small expression that uses the given variable, mostly as both
         // operands, so for variable a Equality gives a = a, LeftShift gives a << 1 and Exponent
         // gives a ^ 2; kinds not listed fall back to the base implementation.
         switch (method.OperatorType)
         {
            case OperatorType.LogicalNot:
               return string.Format("Not {0}", variable);
            case OperatorType.LogicalTrue:
               return string.Format("IsTrue({0})", variable);
            case OperatorType.LogicalFalse:
               return string.Format("IsFalse({0})", variable);
            case OperatorType.Modulus:
               // Modulus and IntegerDivision put the variable on the right, giving 0 Mod a and 1 \
               // a.
               return "0 Mod " + variable;
            case OperatorType.BitwiseAnd:
               return string.Format("{0} And {0}", variable);
            case OperatorType.BitwiseOr:
               return string.Format("{0} Or {0}", variable);
            case OperatorType.ExclusiveOr:
               return string.Format("{0} Xor {0}", variable);
            case OperatorType.LeftShift:
               return string.Format("{0} << 1", variable);
            case OperatorType.Equality:
               return string.Format("{0} = {0}", variable);
            case OperatorType.Inequality:
               return string.Format("{0} <> {0}", variable);
            case OperatorType.IntegerDivision:
               return "1 \\ " + variable;
            case OperatorType.Exponent:
               return string.Format("{0} ^ 2", variable);
            case OperatorType.Concatenate:
               return string.Format("\"\" & {0}", variable);
            default:
               return base.GetOperatorCall(method, variable);
         }
      }

      protected override bool TryParseCurrentSourceWordAsInclude()
      {
         // IncludeCanBeFound is cleared when a class, module or interface is opened, so Imports
         // lines are only recognised before the first such block.
         if (!IncludeCanBeFound)
         {
            return false;
         }

         if (!CurrentSourceWord.GetWord().Equals("Imports", Comparison))
         {
            return false;
         }
         //Is this the last word in the current line?
         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         //Simple namespace Import - Imports System.Xml
         if (CurrentSourceWord.Next.IsLastInLine)
         {
            // A single word after Imports that ends the line becomes one include; the cursor then
            // moves to the word after it, the first word of the next line or null.
            AddInclude("Imports " + CurrentSourceWord.Next);
            CurrentSourceWord = CurrentSourceWord.Next.Next;
            return true;
         }

         // Both the alias form and the list form need at least two words after Imports.
         if (CurrentSourceWord.Next.Next == null)
         {
            return false;
         }

         //Complex namespace Import - Imports NUnit = NUnit.Core
         if (CurrentSourceWord.Next.Next.GetWord().Equals("=", Comparison)
             && CurrentSourceWord.Next.Next.Next != null
             && CurrentSourceWord.Next.Next.Next.IsLastInLine)
         {
            // The alias form needs exactly alias, "=", target, with the target ending the line;
            // the cursor moves past the target.
            AddInclude(string.Format("Imports {0} = {1}", CurrentSourceWord.Next, CurrentSourceWord.Next.Next.Next));
            CurrentSourceWord = CurrentSourceWord.Next.Next.Next.Next;
            return true;
         }

         // The list form collects every second word after Imports, stepping over the comma between
         // names; for Imports A, B it takes A, steps over "," to B, and stops because B ends the
         // line.
         List<string> aliasImportString = new List<string>();

         //Multiple Import - Imports System.Xml, System.Text
         SourceWord topWord = CurrentSourceWord.Next;
         // The loop also stops at the end of the word list, or when the next word is "=", which
         // leaves the cursor on that "=" word below.
         while (topWord != null)
         {
            aliasImportString.Add(topWord.GetWord());

            if (topWord.IsLastInLine || topWord.Next == null)
            {
               break;
            }

            if (topWord.Next.GetWord().Equals("=", Comparison))
            {
               break;
            }

            topWord = topWord.Next.Next;
         }

         // Each collected name becomes its own Imports include, so a list of three names adds
         // three includes.
         if (aliasImportString.Count > 0)
         {
            foreach (string s in aliasImportString)
            {
               AddInclude(string.Format("Imports {0}", s));
            }

            // When the two-word step ran past the last word, topWord is null and the cursor
            // becomes null; otherwise the cursor moves to the word after the last name taken.
            CurrentSourceWord = topWord != null ? topWord.Next : null;
            return true;
         }

         return false;
      }

      protected override bool TryParseCurrentSourceWordAsNamespace()
      {
         // A namespace is only opened when exactly one word follows Namespace on the line; any
         // other form is left for the other parse attempts.
         if (!CurrentSourceWord.GetWord().Equals("Namespace", Comparison))
         {
            return false;
         }

         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         //the name of the namespace must be the last word on the line
         if (!CurrentSourceWord.Next.IsLastInLine)
         {
            return false;
         }

         // OpenNamespace receives the single name word, and the cursor then skips the keyword and
         // the name to the next line.
         OpenNamespace(CurrentSourceWord.Next.GetWord());

         //skip word
         CurrentSourceWord = CurrentSourceWord.Next.Next;
         
         return true;

      }

      protected override bool TryParseCurrentSourceWordAsClass()
      {
         bool isStatic;
         bool hidesInheritedMember;
         bool isInterface;
         bool isAbstract;
         List<string> modifierWords;
         SourceWord current;

         // A null word cannot match any keyword, so it is rejected before the comparisons.
         string currentWord = CurrentSourceWord.GetWord();

         if (currentWord == null)
         {
            return false;
         }

         // The keyword sets the flags: Class gives an ordinary type, Module a static one, since
         // module members are shared in VB, and Interface an interface.
         if (currentWord.Equals("Class", Comparison))
         {
            isStatic = false;
            isInterface = false;
         }
         else if (currentWord.Equals("Module", Comparison))
         {
            isStatic = true;
            isInterface = false;
         }
         else if (currentWord.Equals("Interface", Comparison))
         {
            isStatic = false;
            isInterface = true;
         }
         else
         {
            return false;
         }

         // Modifiers are read backwards from the word before the keyword; only types marked Public
         // are opened, so a bare Class Foo is skipped.
         modifierWords = GetModifiers(CurrentSourceWord.Previous);
         if (!modifierWords.Contains("Public"))
         {
            return false;
         }

         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         // Shadows marks the type as hiding an inherited member, and MustInherit marks it
         // abstract.
         hidesInheritedMember = modifierWords.Contains("Shadows");
         isAbstract = modifierWords.Contains("MustInherit");

         // The description is the name plus the rest of the line, with no space after "(" and none
         // before ")" or ","; the words Foo, (, Of, T, ) give Foo (Of T).
         string description = CurrentSourceWord.Next.GetWord();

         for (current = CurrentSourceWord.Next.Next; current != null && !current.IsFirstInLine; current = current.Next)
         {
            description = description +
                          (description.EndsWith("(") || current.GetWord().Equals(")", Comparison) || current.GetWord().Equals(",", Comparison) ? current.ToString() : " " + current);
         }

         OpenClass(isStatic, hidesInheritedMember, isInterface, isAbstract, description);
         // The cursor lands on the first word of the next line, or null when the words ran out.
         CurrentSourceWord = current;

         //remove current element before descending into other elements
         IncludeCanBeFound = false;
         return true;
      }

      protected override bool TryParseCurrentSourceWordAsNestedBlockBoundary()
      {
         // Only End followed by Class, Module, Interface or Namespace closes the innermost open
         // block; other End forms such as End Sub are not handled here.
         if (!CurrentSourceWord.GetWord().Equals("End", Comparison))
         {
            return false;
         }

         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         if (!CurrentSourceWord.Next.GetWord().Equals("Class", Comparison) &&
             !CurrentSourceWord.Next.GetWord().Equals("Module", Comparison) &&
             !CurrentSourceWord.Next.GetWord().Equals("Interface", Comparison) &&
             CurrentSourceWord.Next.GetWord() != "Namespace")
         {
            return false;
         }

         CloseNestedBlock();
         // Both End and the block keyword are consumed before parsing resumes.
         CurrentSourceWord = CurrentSourceWord.Next.Next;
         return true;

      }

      /// <summary>
      /// VB.Net has no multi line comments
      /// </summary>
      protected override bool TryParseSourceWordAsMultiLineComment(SourceWord sourceWord, out int endOfCommentOffset)
      {
         // The out value must be set even though no comment is ever reported; zero goes with the
         // false result.
         endOfCommentOffset = 0;
         return false;
      }

      protected override void ParseSourceWordAsStringLiteral(SourceWord sourceWord)
      {
         // Only a word that is a lone quote starts a literal; any other word leaves the list
         // unchanged.
         if (!sourceWord.GetWord().Equals("\"", Comparison))
         {
            return;
         }

         //the opening quote belongs to the string
         sourceWord.SetIsIgnored();

         // Every word after the opening quote, up to and including the next quote word, is marked
         // ignored; with no closing quote, every remaining word is marked.
         for (sourceWord = sourceWord.Next; sourceWord != null; sourceWord = sourceWord.Next)
         {
            //within a str
            sourceWord.SetIsIgnored();

            //the closing quote ends the string
            if (sourceWord.GetWord().Equals("\"", Comparison))
            {
               return;
            }
         }
      }

      protected override bool TryParseCurrentSourceWordAsProperty()
      {
         string identifier;
         string propertyType;
         string parameters = null;
         bool hasParameters;
         IndexerType indexerType;
         SourceWord sourceWord;

         // Friend, Protected or Private properties are rejected whatever the constructor flags
         // say; only the method path consults those flags.
         if (!CurrentSourceWord.GetWord().Equals("Property", Comparison))
         {
            return false;
         }

         //part of class definition?
         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         //Decide whether this is a property we can test
         List<string> modifierWords = GetModifiers(CurrentSourceWord.Previous);
         if (modifierWords.Contains("Friend") || modifierWords.Contains("Protected") || modifierWords.Contains("Private"))
         {
            return false;
         }

         // Shared makes the property static, WriteOnly removes the getter and ReadOnly removes the
         // setter; with neither, both accessors are assumed.
         bool isStatic = modifierWords.Contains("Shared");
         bool hasGetter = !modifierWords.Contains("WriteOnly");
         bool hasSetter = !modifierWords.Contains("ReadOnly");

         identifier = CurrentSourceWord.Next.GetWord();
         sourceWord = CurrentSourceWord.Next.Next;

         //an indexer has parameters (Property Item(index As Integer) As String)
         hasParameters = sourceWord.GetWord().Equals("(", Comparison) && sourceWord.Next != null && !sourceWord.Next.GetWord().Equals(")", Comparison);

         // Only a bracket followed by something other than ")" counts as an indexer;
         // GetParametersString moves sourceWord past the closing bracket, and a missing one leaves
         // it null.
         if (hasParameters)
         {
            parameters = GetParametersString(ref sourceWord);
            if (sourceWord == null)
            {
               return false;
            }
         }
         else if (sourceWord.GetWord().Equals("(", Comparison))
         {
            //empty parameter list
            if (sourceWord.Next == null || !sourceWord.Next.GetWord().Equals(")", Comparison))
            {
               // An empty pair of brackets is stepped over so the As clause can follow it.
               return false;
            }
            sourceWord = sourceWord.Next.Next;
         }

         // Non-indexers get Arbitrary only as a placeholder; the rejection below applies only to
         // indexers whose index type is not recognised.
         indexerType = hasParameters ? GetIndexerType(parameters) : IndexerType.Arbitrary;

         //only indexers with a known index type can be tested
         if (hasParameters && indexerType == IndexerType.Arbitrary)
         {
            return false;
         }

         if (sourceWord == null || !sourceWord.GetWord().Equals("As", Comparison) || sourceWord.Next == null)
         {
            return false;
         }

         // The type is built from the words after As until Implements, an "=" initializer or the
         // next line; List, (, Of, String, ) gives List (Of String).
         propertyType = sourceWord.Next.GetWord();

         //multiword type (Property Lines As System.Collections.Generic.List(Of String))
         for (sourceWord = sourceWord.Next.Next; sourceWord != null && !sourceWord.IsFirstInLine; sourceWord = sourceWord.Next)
         {
            if (sourceWord.GetWord().Equals("Implements", Comparison) || sourceWord.GetWord().Equals("=", Comparison))
            {
               break;
            }
            propertyType = propertyType + (propertyType.EndsWith("(") || sourceWord.GetWord().Equals(")", Comparison) || sourceWord.GetWord().Equals(",", Comparison) ? sourceWord.GetWord() : " " + sourceWord.GetWord());
         }

         // The cursor is left where the type ended, so a property with no body is followed by
         // whatever comes next; it moves further only when End Property is found.
         CurrentSourceWord = sourceWord;

         //accessors with a restricted scope cannot be tested
         while (sourceWord != null)
         {
            // The scan stops at the first Property word; if End comes right before it, the cursor
            // skips past End Property, otherwise the cursor stays where the type ended.
            if (sourceWord.ToString() == "Property")
            {
               //skip the body of the property
               if (sourceWord.Previous.ToString() == "End")
               {
                  CurrentSourceWord = sourceWord.Next;
               }
               break;
            }

            // A Private, Protected or Friend modifier directly before Get or Set clears that
            // accessor, since a restricted accessor cannot be called from the test.
            if (sourceWord.GetWord().Equals("Get", Comparison))
            {
               if (sourceWord.Previous.GetWord().Equals("Private", Comparison)
                   || sourceWord.Previous.GetWord().Equals("Protected", Comparison)
                   || sourceWord.Previous.GetWord().Equals("Friend", Comparison))
               {
                  hasGetter = false;
               }
            }
            else if (sourceWord.GetWord().Equals("Set", Comparison))
            {
               if (sourceWord.Previous.GetWord().Equals("Private", Comparison)
                   || sourceWord.Previous.GetWord() == "Protected"
                   || sourceWord.Previous.ToString() == "Friend")
               {
                  hasSetter = false;
               }
            }

            sourceWord = sourceWord.Next;
         }

         if (!hasParameters)
         {
            // A plain property is recorded with the signature Name As Type, for example Count As
            // Integer.
            AddProperty(isStatic, identifier, propertyType, string.Format("{0} As {1}", identifier, propertyType), hasGetter, hasSetter);
            return true;
         }

         // For Item, parameters ByVal index As Integer and type String this gives Item(ByVal index
         // As Integer) As String.
         string indexerSignature = string.Format("{0}({1}) As {2}", identifier, parameters, propertyType);
         string indexerCall = string.Format("{0}({1})", identifier, parameters);

         // Only Array indexers are recorded, with the element expression Item(0) for the
         // identifier Item.
         if (indexerType != IndexerType.Array)
         {
            return false;
         }

         string indexerElement = string.Format("{0}(0)", identifier);
         AddIndexer(indexerType, identifier, propertyType, indexerSignature, indexerCall, indexerElement, hasGetter, hasSetter);
         return true;
      }

      protected override bool TryParseCurrentSourceWordAsMethod()
      {
         bool isPublic;
         string methodName;
         string methodSignature;
         string parameters;
         string returnType;
         string endOfMethod;
         List<ParameterInfo> paramList;
         OperatorType operatorType;

         //methods have different endings: sub - no return value, function - return value
         bool isFunction = CurrentSourceWord.GetWord().Equals("Function", Comparison);
         // Function and Operator expect an As clause with a return type; Sub has none.
         bool isOperator = CurrentSourceWord.GetWord().Equals("Operator", Comparison);

         if (!isFunction && !isOperator && !CurrentSourceWord.GetWord().Equals("Sub", Comparison))
         {
            return false;
         }

         if (CurrentSourceWord.Next == null)
         {
            return false;
         }

         // At least a name and one more word must follow the keyword before anything is read.
         if (CurrentSourceWord.Next.Next == null)
         {
            return false;
         }

         //Decide whether this is a method
         List<string> modifierWords = GetModifiers(CurrentSourceWord.Previous);
         // Access follows CheckAccessModifiers: Protected, then Private, then Friend decide
         // against the constructor flags, and anything else counts as public.
         if (!CheckAccessModifiers(modifierWords, out isPublic))
         {
            return false;
         }

         bool isStatic = modifierWords.Contains("Shared");

         if (!isOperator)
         {
            methodName = CurrentSourceWord.Next.GetWord();
            methodSignature = string.Format("{0} {1}", isFunction ? "Function" : "Sub", methodName);
         }
         else
         {
            // Operator names keep the keyword, such as Operator +, which is the form
            // GetOperatorType switches on.
            methodName = string.Format("Operator {0}", CurrentSourceWord.Next.GetWord());
            methodSignature = methodName;
         }

         SourceWord topWord = CurrentSourceWord.Next.Next;
         // A generic list directly after the name is added to the signature, so Foo followed by (,
         // Of, T, ) gives Function Foo(Of T); topWord then points past it.
         methodSignature = methodSignature + GetGenericTypeParametersString(ref topWord);

         //the parameters must follow
         if (topWord == null || !topWord.GetWord().Equals("(", Comparison) || topWord.Next == null)
         {
            // After any generic list a parameter list must follow, even an empty one.
            return false;
         }

         parameters = GetParametersString(ref topWord);
         returnType = null;

         if (isFunction || isOperator)
         {
            if (topWord == null || !topWord.GetWord().Equals("As", Comparison) || topWord.Next == null)
            {
               return false;
            }

            // The return type is built like a property type, but a "." word is also joined without
            // a space; Implements or Handles ends it.
            returnType = topWord.Next.GetWord();

            //multiword return type (Function Lines() As System.Collections.Generic.List(Of String))
            for (topWord = topWord.Next.Next; topWord != null && !topWord.IsFirstInLine; topWord = topWord.Next)
            {
               if (topWord.GetWord().Equals("Implements", Comparison) || topWord.GetWord().Equals("Handles", Comparison))
               {
                  break;
               }
               returnType = returnType + (returnType.EndsWith("(") || topWord.GetWord().Equals(")", Comparison) || topWord.GetWord().Equals(",", Comparison) || topWord.GetWord().Equals(".", Comparison) ? topWord.GetWord() : " " + topWord.GetWord());
            }
         }

         // Parameters ByVal a As Integer, ByVal b As Integer and return type Integer give Function
         // Add(ByVal a As Integer, ByVal b As Integer) As Integer; a Sub gets no As clause.
         methodSignature = methodSignature + string.Format("({0}){1}", parameters, isFunction || isOperator ? " As " + returnType : null);

         paramList = GetParameters(parameters);
         // GetOperatorType may rename methodName through its ref parameter before the method is
         // recorded.
         operatorType = isOperator ? GetOperatorType(ref methodName, paramList) : OperatorType.None;

         AddMethod(isStatic, isPublic, methodName, returnType, methodSignature, operatorType, paramList);

         // Interface members have no body and no End line, so parsing resumes right after the
         // signature.
         if (CurrentClassIsInterface)
         {
            CurrentSourceWord = topWord;
            return true;
         }

         //skip the body of the method
         endOfMethod = isFunction ? "Function" : isOperator ? "Operator" : "Sub";

         // Words are skipped until the matching End Function, End Operator or End Sub; the cursor
         // moves past it, or becomes null when no such end is found.
         while (topWord != null && !(topWord.ToString() == endOfMethod && topWord.Previous.ToString() == "End"))
         {
            topWord = topWord.Next;
         }

         CurrentSourceWord = topWord == null ? null : topWord.Next;
         return true;
      }
     
      protected override string GetXsdType(string type)
      {
         // Maps VB primitive names to XML Schema type names; any other name, including Decimal and
         // DateTime, is returned unchanged.
         switch (type)
         {
            case "Char":
               return "xsd:char";
            case "SByte":
               return "xsd:SByte";
            case "Short":
               return "xsd:short";
            case "UShort":
               return "xsd:unsignedShort";
            case "Integer":
               return "xsd:int";
            case "UInteger":
               return "xsd:unsignedInt";
            case "Long":
               return "xsd:long";
            case "ULong":
               return "xsd:unsignedLong";
            case "Single":
               return "xsd:float";
            case "Double":
               return "xsd:double";
            case "Boolean":
               return "xsd:boolean";
            case "String":
               return "xsd:string";
            case "Byte":
               return "xsd:unsignedByte";
            default:
               return type;
         }
      }

      protected override string GetDefaultValue(string type)
      {
         // The listed built-in names get fixed literals; every other name, such as a class, gets a
         // constructor call from GetNewStatement.
         switch (type)
         {
            case "String":
               return "string.Empty";
            case "Byte":
               return "0";
            case "UShort":
               return "0";
            case "Double":
               return "0d";
            case "Single":
               return "0f";
            case "Char":
               return "\" \"";
            case "Object()":
               return "New Object(){0}";
            case "Long":
               return "0L";
            case "ULong":
               return "0UL";
            case "SByte":
               return "0";
            case "Decimal":
               return "0";
            case "Boolean":
               return "false";
            case "Short":
               return "0";
            case "UInteger":
               return "0";
            case "Integer":
               return "0";
            case "DateTime":
               return "DateTime.MinValue";
            default:
               return GetNewStatement(type);
         }
      }

      protected override string GetDefaultNullValue(string type)
      {
         // Names not listed fall back to GetDefaultValue, which in turn ends in GetNewStatement.
         switch (type)
         {
            case "DateTime":
               return "DateTime.MinValue";
            case "Boolean":
               return "false";
            case "Byte":
               return "0";
            case "UShort":
               return "0";
            case "Double":
               return "0";
            case "Short":
               return "0";
            case "Decimal":
               return "0";
            case "Char":
               return "\" \"";
            case "UInteger":
               return "0";
            case "ULong":
               return "0";
            case "SByte":
               return "0";
            case "Long":
               return "0L";
            case "Integer":
               return "0";
            case "Single":
               return "0f";
            default:
               return GetDefaultValue(type);
         }
      }

      protected override string GetMinValueImplementation(string type)
      {
         // Unlisted names fall back to a constructor call from GetNewStatement rather than to a
         // minimum.
         switch (type)
         {
            case "DateTime":
               return "DateTime.MinValue";
            case "Boolean":
               return "false < true";
            case "Byte":
               return "0";
            case "UShort":
               return "0";
            case "Double":
               return "Double.MinValue";
            case "Short":
               return "0";
            case "Decimal":
               return "Decimal.MinValue";
            case "Char":
               return "\" \"";
            case "UInteger":
               return "0";
            case "ULong":
               return "0";
            case "SByte":
               return "0";
            case "Long":
               return "Long.MinValue";
            case "Integer":
               return "0";
            case "Single":
               return "Single.MinValue";
            default:
               return GetNewStatement(type);
         }
      }

      protected override string GetMaxValueImplementation(string type)
      {
         // The integer cases use decimal literals of each type's largest value, for example 65535
         // for UShort; unlisted names fall back to GetNewStatement.
         switch (type)
         {
            case "DateTime":
               return "DateTime.MaxValue";
            case "Boolean":
               return "false > true";
            case "Byte":
               return "255";
            case "UShort":
               return "65535";
            case "Double":
               return "Double.MaxValue";
            case "Short":
               return "32767";
            case "Decimal":
               return "Decimal.MaxValue";
            case "Char":
               return "\" \"";
            case "UInteger":
               return "4294967295";
            case "ULong":
               return "18446744073709551615";
            case "SByte":
               return "127";
            case "Long":
               return "Long.MaxValue";
            case "Integer":
               return "2147483647";
            case "Single":
               return "Single.MaxValue";
            default:
               return GetNewStatement(type);
         }
      }

      /// <summary>
      /// Returns true if the type supports the Const keyword
      /// </summary>
      protected override bool CheckSupportConst(string type)
      {
         // Fourteen names are accepted; String and any other name return false, which makes
         // ProcessConstLine choose Private Shared.
         switch (type)
         {
            case "DateTime":
               return true;
            case "Boolean":
               return true;
            case "Byte":
               return true;
            case "UShort":
               return true;
            case "Double":
               return true;
            case "UInteger":
               return true;
            case "ULong":
               return true;
            case "SByte":
               return true;
            case "Decimal":
               return true;
            case "Short":
               return true;
            case "Char":
               return true;
            case "Integer":
               return true;
            case "Single":
               return true;
            case "Long":
               return true;
            default:
               return false;
         }
      }

      protected override void AddDefineDebugElement(XElement parent, string value)
      {
         // The element lives in the base parser's XmlNamespace, like the other project elements
         // added here.
         parent.Add(new XElement(BaseParser.XmlNamespace + "DefineDebug", value));
      }

      protected override void AddDefineTraceElement(XElement parent, string value)
      {
         parent.Add(new XElement(BaseParser.XmlNamespace + "DefineTrace", value));
      }

      protected override void AddImportElements(XElement parent)
      {
         // Adds one Imports group holding Import entries for System and System.Data.
         parent.Add(new XElement(BaseParser.XmlNamespace + "Imports",
            new XElement(BaseParser.XmlNamespace + "Import", new XAttribute("Include", "System")),
            new XElement(BaseParser.XmlNamespace + "Import", new XAttribute("Include", "System.Data"))));
      }

      protected override void AddImportElement(XElement parent)
      {
         string vbImport = "VB" + "MyApp.Remo" + "tingImport";
         // Adds a single Import element whose Include value is the string assembled on the line
         // above.
         parent.Add(new XElement(BaseParser.XmlNamespace + "Import", new XAttribute("Include", vbImport)));
      }

      #region Library Methods

      /// <summary>
      /// Check whether the method has a valid access modifier
      /// </summary>
      /// <param name="modifiers"></param>
      /// <param name="isPublic">True if this method is public</param>
      /// <returns>True if the method is accessible</returns>
      private bool CheckAccessModifiers(List<string> modifiers, out bool isPublic)
      {
         // isPublic must be set on every path; it stays false for the three restricted cases.
         isPublic = false;

         //Check whether this is a protected method
         if (modifiers.Contains("Protected"))
         {
            // Protected is checked before Private and Friend, so a Protected Friend method follows
            // the protected flag.
            return ProcessProtectedMethods;
         }

         //Check whether this is a private method
         if (modifiers.Contains("Private"))
         {
            return ProcessPrivateMethods;
         }

         //Check whether this is a internal method
         if (modifiers.Contains("Friend"))
         {
            return ProcessInternalMethods;
         }

         isPublic = true;
         return true; //default to public
      }

      private static OperatorType GetOperatorType(ref string methodName, List<ParameterInfo> parameters)
      {
         // Binary operators expect two parameters; the unary cases lower this to one.
         int countParams = 2;

         OperatorType returnValue;

         switch (methodName)
         {
            case "Operator +":
               // Plus and minus are the only operators whose kind depends on the parameter count:
               // one parameter gives UnaryPlus or UnaryNegation, any other count the binary form.
               if (parameters.Count == 1)
               {
                  returnValue = OperatorType.UnaryPlus;
                  countParams = 1;
               }
               else
               {
                  returnValue = OperatorType.Plus;
               }
               break;
            case "Operator -":
               if (parameters.Count == 1)
               {
                  returnValue = OperatorType.UnaryNegation;
                  countParams = 1;
               }
               else
               {
                  returnValue = OperatorType.Subtract;
               }
               break;
            case "Operator Not":
               returnValue = OperatorType.LogicalNot;
               countParams = 1;
               break;
            case "Operator IsTrue":
               returnValue = OperatorType.LogicalTrue;
               countParams = 1;
               break;
            case "Operator IsFalse":
               returnValue = OperatorType.LogicalFalse;
               countParams = 1;
               break;
            case "Operator *":
               returnValue = OperatorType.Multiply;
               break;
            case "Operator /":
               returnValue = OperatorType.Division;
               break;
            case "Operator Mod":
               returnValue = OperatorType.Modulus;
               break;
            case "Operator \\":
               returnValue = OperatorType.IntegerDivision;
               break;
            case "Operator ^":
               returnValue = OperatorType.Exponent;
               break;
            case "Operator >>":
               returnValue = OperatorType.RightShift;
               break;
            case "Operator >":
               returnValue = OperatorType.GreaterThan;
               break;
            case "Operator =":
               returnValue = OperatorType.Equality;
               break;
            case "Operator <>":
               returnValue = OperatorType.Inequality;
               break;
            case "Operator <":
               returnValue = OperatorType.LessThan;
               break;
            case "Operator >=":
               returnValue = OperatorType.GreaterThanOrEqual;
               break;
            case "Operator <=":
               returnValue = OperatorType.LessThanOrEqual;
               break;
            case "Operator Like":
               returnValue = OperatorType.Like;
               break;
            case "Operator Or":
               returnValue = OperatorType.BitwiseOr;
               break;
            case "Operator &":
               returnValue = OperatorType.Concatenate;
               break;
            case "Operator And":
               returnValue = OperatorType.BitwiseAnd;
               break;
            case "Operator Xor":
               returnValue = OperatorType.ExclusiveOr;
               break;
            case "Operator <<":
               returnValue = OperatorType.LeftShift;
               break;
            default:
               // Operators not listed return None and leave methodName unchanged.
               return OperatorType.None;
         }

         //Check we are testing the right overload of the operator
         if (parameters.Count != countParams)
         {
            // A count mismatch also returns None, for example Operator Not declared with two
            // parameters.
            return OperatorType.None;
         }

         // Only a recognised operator with the right count is renamed, using
         // GetOperatorMethodName.
         methodName = GetOperatorMethodName(returnValue);
         return returnValue;
      }
      
      private static List<string> GetModifiers(SourceWord modifierWord)
      {
         // The list is filled in reverse order, nearest modifier first.
         List<string> modifierWords = new List<string>();

         // Walks backwards until the word that ends the previous line, an "=" or a ">" that closes
         // an attribute; a keyword that starts its line therefore yields an empty list.
         while (modifierWord != null && !modifierWord.IsLastInLine
                && !modifierWord.GetWord().Equals("=", Comparison) && modifierWord.GetWord() != ">")
         {
            modifierWords.Add(modifierWord.GetWord());
            modifierWord = modifierWord.Previous;
         }

         return modifierWords;
      }

      private static IndexerType GetIndexerType(string parametersString)
      {
         // Splits on spaces and commas, so two parameters give more than four items and end up
         // Arbitrary.
         string[] items = parametersString.Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);

         // ByVal index As Integer gives four items and index As Integer gives three; both count as
         // Array, and every other shape counts as Arbitrary.
         if (items.Length == 4)
         {
            //ByVal index As Integer
            if (BaseParser.Unbrace(items[0]).Equals("ByVal", BaseParser.Comparison)
                && BaseParser.Unbrace(items[2]).Equals("As", BaseParser.Comparison)
                && BaseParser.Unbrace(items[3]).Equals("Integer", BaseParser.Comparison))
            {
               return IndexerType.Array;
            }
         }
         else if (items.Length == 3)
         {
            //index As Integer
            if (BaseParser.Unbrace(items[1]) == "As" && items[2].ToLower() == "integer")
            {
               return IndexerType.Array;
            }
         }
         return IndexerType.Arbitrary;  // default
      }

      private static string GetGenericTypeParametersString(ref SourceWord sourceWord)
      {
         // With no generic list the string stays empty and sourceWord is left where it was, so the
         // caller sees the parameter bracket next.
         string safeMethodSignature = string.Empty;

         //generic method Method(Of TypeVariable)
         if (!sourceWord.GetWord().Equals("(", Comparison) || sourceWord.Next == null || !sourceWord.Next.GetWord().Equals("Of", Comparison))
         {
            return safeMethodSignature;
         }

         while (sourceWord != null)
         {
            // Of and commas get a trailing space and other words none, so the words (, Of, K, ",",
            // V, ) give (Of K, V).
            safeMethodSignature = safeMethodSignature + (sourceWord.GetWord().Equals("Of", Comparison) || sourceWord.GetWord().Equals(",", Comparison) ? sourceWord.GetWord() + " " : sourceWord.GetWord());

            // The first ")" ends the list and sourceWord moves past it; without one, sourceWord
            // ends up null.
            if (sourceWord.ToString() == ")")
            {
               sourceWord = sourceWord.Next;
               break;
            }

            sourceWord = sourceWord.Next;
         }

         return safeMethodSignature;
      }
      
      private static string GetParametersString(ref SourceWord sourceWord)
      {
         string methodSignature = string.Empty;
         // Bracket depth starts at zero; only the outermost pair is dropped, so inner brackets
         // such as those in List(Of String) stay in the text.
         int bracketLevel = 0;

         while (sourceWord != null)
         {
            if (sourceWord.GetWord().Equals("(", Comparison))
            {
               // The increment happens after the comparison, so only the first "(" sees level zero
               // and is skipped.
               if (bracketLevel++ == 0)
               {
                  //the outer bracket is not part of the parameters
                  sourceWord = sourceWord.Next;
                  continue;
               }
            }
            else if (sourceWord.GetWord().Equals(")", Comparison))
            {
               // Reaching level zero again means the matching close bracket; sourceWord then
               // points past it for the caller.
               if (--bracketLevel == 0)
               {
                  sourceWord = sourceWord.Next;
                  break;
               }
            }

            // Words are joined with one space, except that nothing separates the first word, a
            // comma, a bracket, or a word after "(", which yields ByVal a As Integer, ByVal b As
            // Integer.
            methodSignature = methodSignature + (string.IsNullOrEmpty(methodSignature) || sourceWord.GetWord().Equals(",", Comparison) || sourceWord.GetWord().Equals("(", Comparison) || sourceWord.GetWord().Equals(")", Comparison) || methodSignature.EndsWith("(") ? sourceWord.ToString() : " " + sourceWord);
            sourceWord = sourceWord.Next;
         }

         return methodSignature;
      }

      /// <summary>
      /// Get the parameters of a method
      /// </summary>
      /// <param name="parametersString">The parameters as written in the source code</param>
      /// <returns>The parameters</returns>
      private List<ParameterInfo> GetParameters(string parametersString)
      {
         List<ParameterInfo> paramList;

         paramList = new List<ParameterInfo>();

         // Arguments are split on commas only, and empty pieces are dropped, so an empty string
         // gives an empty list.
         string[] arguments = parametersString.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

         foreach (string arg in arguments)
         {
            string name = null;
            string type = string.Empty;
            bool isOut = false;

            string[] argumentsAstype = arg.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < argumentsAstype.Length; i++)
            {
               string part = argumentsAstype[i];

               // ByVal and As are skipped, and ByRef marks the parameter as out; the first other
               // word is the name and the rest form the type.
               if (part.Equals("ByVal", Comparison) || part.Equals("As", Comparison))
               {
                  continue;
               }

               if (part.Equals("ByRef", Comparison))
               {
                  isOut = true;
                  continue;
               }

               //The name comes first, the type after it
               if (string.IsNullOrEmpty(name))
               {
                  name = part;
                  continue;
               }

               type = type + (string.IsNullOrEmpty(type) ? part : " " + part);

               // A parameter is added only while handling its last word, so ByRef count As Integer
               // gives count of type Integer with the out flag, while a name with no type adds
               // nothing.
               if (i == argumentsAstype.Length - 1)
               {
                  // The default, null, minimum and maximum values are all derived from the type
                  // text.
                  paramList.Add(new ParameterInfo(name, type, GetValue(type),
                     GetDefaultNullValue(type), GetMinValue(type),
                     GetMaxValue(type), isOut, false, name));
               }
            }
         }

         return paramList;
      }
      
      /// <summary>
      /// Return the standard VB.Net code for calling the constructor
      /// </summary>
      /// <param name="type">The type of object</param>
      /// <returns>The line of code that will create the object</returns>
      private static string GetNewStatement(string type)
      {
         // Types that look like DateTime get their MinValue, so DateTime becomes
         // DateTime.MinValue; any other name becomes a parameterless constructor call such as New
         // Foo().
         if (BaseParser.LooksLike(type, "DateTime"))
         {
            return string.Format("{0}.MinValue", type);
         }

         return string.Format("New {0}()", type);

      }
      #endregion
   }
}
