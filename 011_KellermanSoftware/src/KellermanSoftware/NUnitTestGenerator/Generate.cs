/*
 * Turns each input source file into one generated test file per class by filling a text template
 * with data from a parser. GenerateTests walks the input files, picks a BaseParser by file
 * extension, reads the template and asks the parser for the file's ClassInfo list. The classes are
 * sorted and their overloads numbered. Each class then gets its own copy of the template with its
 * tags replaced, and the property and method blocks are cut out and expanded once per member by
 * BuildProperty and BuildMethod, the latter using BuildParameters and BuildParameterValues.
 * Existing outputs are copied to a Backup folder before being overwritten, and the written paths
 * are returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using KellermanSoftware.Common.Gui;
using KellermanSoftware.Common;
using KellermanSoftware.NUnitTestGenerator.Properties;

namespace KellermanSoftware.NUnitTestGenerator
{
    public class Generate
    {
        /// <summary>
        /// Returns the full paths of the test files written. In trial mode at most 20 input files
        /// are processed. Files in which the parser finds no classes write nothing and are listed
        /// in a report at the end, shown on the console or in a message box depending on
        /// consoleMode.
        /// </summary>
        public List<string> GenerateTests(bool trialMode, bool consoleMode, List<string> inputFiles, string templateFile, string outputDirectory)
        {
            //Files that do not contain any classes
            List<string> filesWithoutClasses = new List<string>();

            //Number of files parsed in trial mode
            int fileCount = 0;

            //Get our settings to apply to the file
            Settings s = Properties.Settings.Default;
            // Prefix and suffix put around the class name in output names, except for Stub
            // templates.
            var filePrefix = s.FilePrefix;
            var fileSuffix = s.FileSuffix;

            //List to hold generated files
            List<string> generatedFiles = new List<string>();

            // Kept across consecutive files that share an extension and set again by GetParser
            // whenever the extension changes.
            BaseParser parser = null;

            //Templates are kept with the application
            string templatePath = Path.Combine(Application.StartupPath, "Templates");

            // Read again for each input file, because the instruction tags stripped from it start
            // with the current parser's LineComment, so the result differs by language.
            string templateText = string.Empty;
            string propertyTemplate = string.Empty;
            string methodTemplate = string.Empty;

            //Existing tests are backed up before they are overwritten
            string backupDirectory = Path.Combine(outputDirectory, "Backup");

            // Compared with each file's extension so GetParser is skipped while consecutive files
            // share one.
            string lastExtension = string.Empty;

            //Load a list of parsers - this is extensible
            List<BaseParser> parsers = new List<BaseParser>();
            // A file whose extension no parser in this list claims makes GetParser throw, which
            // stops the whole run.
            parsers.Add(new ParseCSharp());
            parsers.Add(new ParseVbDotNet());

            //Iterate through files
            foreach (var file in inputFiles)
            {
                if (consoleMode)
                {
                    //Show status if we are at the command line
                    Console.WriteLine("Parsing " + file);
                }

                //Check trial 20 files limit exceeded
                if (trialMode)
                {
                    // fileCount counts files already started. With 20 processed, the 21st file
                    // shows the message and break ends the file loop, while the files generated so
                    // far are still returned and the no-class report still runs.
                    if (fileCount >= 20)
                    {
                        string trialMessage = "This application is restricted in trial mode to 20 files.\r\n\r\nA full license is required to generate the complete set of tests.";

                        if (consoleMode)
                        {
                            Console.WriteLine(trialMessage);
                        }
                        else
                        {
                            GuiUtility.MessageBoxExclamation(trialMessage, "20 File Limit in Trial Mode");
                        }
                        break;
                    }

                    fileCount++;
                }

                //Find the parser
                string extension = Path.GetExtension(file);

                if (extension != lastExtension)
                {
                    lastExtension = extension;
                    parser = GetParser(parsers, extension);
                }

                // Outside console mode the template name is resolved under the Templates folder
                // next to the executable; in console mode templateFile is used as given.
                if (!consoleMode)
                {
                    templateFile = Path.Combine(templatePath, templateFile);
                }

                //Read the template and remove the template instructions
                templateText = File.ReadAllText(templateFile, Encoding.Default);
                // Replaces the instruction block, whose markers begin with the parser's line
                // comment, with an empty string, so template guidance does not reach the generated
                // files.
                templateText = StringUtil.ReplaceTag(templateText,
                                                     parser.LineComment + "->INSTRUCTIONSBEGIN",
                                                     parser.LineComment + "->INSTRUCTIONSEND",
                                                     string.Empty);

                //Get the classes in the file
                List<ClassInfo> classes = parser.GetClasses(file);

                //Skip the file if it has no classes
                if (classes.Count <= 0)
                {
                    // Only the file name is kept for the report, and the file gets no output and
                    // no backup.
                    filesWithoutClasses.Add(Path.GetFileName(file));
                    continue;
                }

                //Sort the classes
                SortClass(classes);

                //Set the index for each method - so 10 MakeCurrency(string value) become MakeCurrency, MakeCurrency1, MakeCurrency2, etc
                SetMethodIndex(classes);

                //Iterate through classes within a file
                foreach (ClassInfo myClass in classes)
                {
                    string outFile;

                    // The check looks for "Stub" anywhere in the template path. A Stub template
                    // gives "Stub" plus class name plus the template's extension, and Blank.txt
                    // forces .cs. Any other template gives prefix plus class name plus suffix plus
                    // its own extension; for example, class Widget with suffix Test and template
                    // Default.cs gives WidgetTest.cs.
                    if (templateFile.Contains("Stub"))
                    {
                        outFile = Path.Combine(outputDirectory, "Stub" + myClass.ClassName + Path.GetExtension(templateFile));
                    }
                    else if (Path.GetFileName(templateFile).Equals("Blank.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        outFile = Path.Combine(outputDirectory, filePrefix + myClass.ClassName + fileSuffix + ".cs");
                    }
                    else
                    {
                        outFile = Path.Combine(outputDirectory, filePrefix + myClass.ClassName + fileSuffix + Path.GetExtension(templateFile));
                    }

                    //Back up the existing test
                    string backupFile = Path.Combine(backupDirectory, Path.GetFileName(outFile));

                    // Only an existing output is copied, overwriting any earlier backup of the
                    // same name, so Backup holds just the latest previous version. The directory
                    // is created when first needed.
                    if (File.Exists(outFile))
                    {
                        Directory.CreateDirectory(backupDirectory);
                        File.Copy(outFile, backupFile, true);
                    }

                    //Save the file name to the generated list
                    generatedFiles.Add(outFile);

                    // Starts as the whole template with its instruction block removed. Class-level
                    // tags are replaced on this builder, and the property and method blocks inside
                    // it are swapped for the expanded member code afterwards.
                    StringBuilder methodBuilder = new StringBuilder(templateText.Length * 2);
                    methodBuilder.Append(templateText);

                    //Get the property and method templates
                    propertyTemplate = StringUtil.StringBetween(templateText,
                                                                parser.LineComment + "->PROPERTYBEGIN",
                                                                parser.LineComment + "->PROPERTYEND");

                    // Both blocks are taken from templateText, not methodBuilder, and are cut
                    // again for every class. They therefore still hold their raw tags, and one
                    // class's values never carry into the next.
                    methodTemplate = StringUtil.StringBetween(templateText,
                                                              parser.LineComment + "->METHODCODEBEGIN",
                                                              parser.LineComment + "->METHODCODEEND");

                    //Set the substitution variables
                    methodBuilder.Replace("->CONSTRUCTORTEXT", myClass.ConstructorText);
                    methodBuilder.Replace("->ASSEMBLYNAME", myClass.AssemblyName);
                    methodBuilder.Replace("->ASSEMBLYENGLISHNAME", myClass.AssemblyEnglishName);
                    methodBuilder.Replace("->NAMESPACE", myClass.NameSpace);
                    methodBuilder.Replace("->CLASSNAME", myClass.ClassName);

                    //Static classes have no instance
                    if (myClass.IsStaticOrShared)
                    {
                        // Runs before the general ->VARIABLENAME replacement, so a static class
                        // gets a line-comment marker followed by "Static class", and the later
                        // replacement finds nothing left to change.
                        methodBuilder.Replace("->VARIABLENAME", parser.LineComment + "Static class");
                    }

                    methodBuilder.Replace("->VARIABLENAME", myClass.VariableName);
                    methodBuilder.Replace("->LOCALNAME", myClass.LocalName);
                    methodBuilder.Replace("->ORIGINALPASCALNAME", myClass.EnglishName);
                    methodBuilder.Replace("->CLASSSUMMARYHERE", myClass.ClassSummary);
                    // Date, time and machine tags take their values at generation time, from the
                    // local clock and current culture.
                    methodBuilder.Replace("->YEAR", DateTime.Now.Year.ToString());
                    // ROOTTYPE and SUBTYPE are the first and second dot-separated namespace
                    // segments, taken by GetNamespacePart.
                    methodBuilder.Replace("->ROOTTYPE", GetNamespacePart(myClass.NameSpace, 1));
                    methodBuilder.Replace("->SUBTYPE", GetNamespacePart(myClass.NameSpace, 2));
                    methodBuilder.Replace("->FILENAME", Path.GetFileName(outFile));
                    methodBuilder.Replace("->SHORTDATE", DateTime.Now.ToShortDateString());
                    methodBuilder.Replace("->LONGDATE", DateTime.Now.ToLongDateString());
                    methodBuilder.Replace("->SHORTTIME", DateTime.Now.ToShortTimeString());
                    methodBuilder.Replace("->LONGTIME", DateTime.Now.ToLongTimeString());
                    methodBuilder.Replace("->MACHINE", Environment.MachineName);

                    //Prepare include list
                    StringBuilder includeBuilder = new StringBuilder();
                    // The containment check is a plain substring test against the whole template,
                    // and the resulting list fills both include tags.
                    foreach (var include in myClass.Includes)
                    {
                        //Do not add the includes that are already in the template
                        if (!templateText.Contains(include))
                        {
                            includeBuilder.AppendLine(include);
                        }
                    }

                    //Replace the includes tag
                    methodBuilder.Replace("->NUNITLIBNAMESPACE", includeBuilder.ToString());
                    methodBuilder.Replace("->INCLUDES", includeBuilder.ToString());

                    // Only these class-level tags are filled in the member templates; the rest,
                    // such as ->VARIABLENAME, are left for BuildProperty and BuildMethod.
                    propertyTemplate = propertyTemplate.Replace("->ASSEMBLYNAME", myClass.AssemblyName);
                    propertyTemplate = propertyTemplate.Replace("->ASSEMBLYENGLISHNAME", myClass.AssemblyEnglishName);
                    propertyTemplate = propertyTemplate.Replace("->NAMESPACE", myClass.NameSpace);
                    propertyTemplate = propertyTemplate.Replace("->CLASSNAME", myClass.ClassName);
                    propertyTemplate = propertyTemplate.Replace("->LOCALNAME", myClass.LocalName);
                    propertyTemplate = propertyTemplate.Replace("->ORIGINALPASCALNAME", myClass.EnglishName);

                    methodTemplate = methodTemplate.Replace("->ASSEMBLYNAME", myClass.AssemblyName);
                    methodTemplate = methodTemplate.Replace("->ASSEMBLYENGLISHNAME", myClass.AssemblyEnglishName);
                    methodTemplate = methodTemplate.Replace("->NAMESPACE", myClass.NameSpace);
                    methodTemplate = methodTemplate.Replace("->CLASSNAME", myClass.ClassName);
                    methodTemplate = methodTemplate.Replace("->LOCALNAME", myClass.LocalName);
                    methodTemplate = methodTemplate.Replace("->ORIGINALPASCALNAME", myClass.EnglishName);

                    //ALL PROPERTIES CODE
                    StringBuilder sb = new StringBuilder(propertyTemplate.Length * 2 * myClass.Properties.Count);

                    //Iterate through all properties
                    foreach (var prop in myClass.Properties)
                    {
                        // Properties are appended in the ascending PropertyName order set by
                        // SortClass.
                        sb.Append(BuildProperty(parser, myClass, prop, propertyTemplate));
                    }

                    //Add additional line formatting so it looks good
                    if (myClass.Properties.Count <= 0)
                    {
                        // With no properties, the block becomes a bare line-comment marker
                        // followed by the line break appended next.
                        sb.Append(parser.LineComment);
                    }
                    sb.Append("\r\n");

                    //ALL METHOD CODE
                    StringBuilder methodCodeBuilder = new StringBuilder(methodTemplate.Length * 2 * myClass.Methods.Count);

                    //Iterate through all methods
                    foreach (MethodInfo method in myClass.Methods)
                    {
                        // Methods come in the sorted order that SetMethodIndex used, so overload
                        // numbers follow that order.
                        methodCodeBuilder.Append(BuildMethod(parser, myClass, method, methodTemplate));
                    }

                    //Add additional line formatting so it looks good
                    if (myClass.Methods.Count <= 0)
                    {
                        // With no methods, the block becomes one comment line reading " No methods
                        // found".
                        methodCodeBuilder.Append(parser.LineComment);
                        methodCodeBuilder.Append(" No methods found\r\n");
                    }

                    //Special template replacements
                    //Replace the properties
                    string finalCode = StringUtil.ReplaceTag(methodBuilder.ToString(),
                                                            parser.LineComment + "->PROPERTYBEGIN",
                                                            parser.LineComment + "->PROPERTYEND",
                                                            sb.ToString());

                    //Replace the Methods
                    finalCode = StringUtil.ReplaceTag(finalCode,
                                                            parser.LineComment + "->METHODCODEBEGIN",
                                                            parser.LineComment + "->METHODCODEEND",
                                                            methodCodeBuilder.ToString());

                    //Write the file to disk
                    File.WriteAllText(outFile, finalCode, Encoding.Default);

                } // End for class


            } //End for input file


            //Tell the user about files without classes
            if (filesWithoutClasses.Count > 0)
            {
                // Each class-less file name goes on its own line, and the report goes to the
                // console or a message box, in the same way status was shown during the run.
                StringBuilder message = new StringBuilder(4096);
                message.Append("No classes were found in these files:");
                message.Append(Environment.NewLine);
                for (int i = 0; i < filesWithoutClasses.Count; i++)
                {
                    message.Append(filesWithoutClasses[i]);
                    message.Append(Environment.NewLine);
                }

                if (!consoleMode)
                {
                    GuiUtility.MessageBoxExclamation(message.ToString(), "No Classes Found");
                }
                else
                {
                    Console.WriteLine(message);
                }
            }

            // Holds one path per class written, in generation order.
            return generatedFiles;
        }

        /// <summary>
        /// Generate a test block for a property
        /// </summary>
        /// <param name="parser">The parser class</param>
        /// <param name="myClass">The class holding the property</param>
        /// <param name="prop">The property</param>
        /// <param name="propertyTemplate">The property template</param>
        /// <returns>A parsed template</returns>
        private StringBuilder BuildProperty(BaseParser parser, ClassInfo myClass,
                                             PropertyInfo prop, string propertyTemplate)
        {
            // Works on a fresh copy of the property template, so tags that do not apply to this
            // property stay in the text as written.
            StringBuilder builder = new StringBuilder(propertyTemplate.Length * 2);
            builder.Append(propertyTemplate);
            builder.Replace("->PROPERTYSUMMARY", prop.PropertySummary);

            //Comment out the set test if property is read only
            if (!prop.CanWrite)
            {
                // Puts the parser's line-comment marker plus a note where the tag was, so the rest
                // of that template line becomes a comment in the generated code.
                builder.Replace("->SETTEST", parser.LineComment + "Read only property");
            }

            //Comment out the get test if property is write only
            if (!prop.CanRead)
            {
                builder.Replace("->GETTEST", parser.LineComment + "Write only property");
            }

            // Indexers are exercised with a fixed key: an Integer indexer on variable obj yields
            // obj[0] and a String indexer yields obj["key"]. Other IndexerType values leave both
            // indexer tags untouched.
            if (prop.IndexerType == eIndexerType.Integer)
            {
                builder.Replace("->INDEXERGET", String.Format("{0}[0]", myClass.VariableName));
                builder.Replace("->INDEXERSET", String.Format("{0}[0]", myClass.VariableName));
            }
            else if (prop.IndexerType == eIndexerType.String)
            {
                builder.Replace("->INDEXERGET", String.Format("{0}[\"key\"]", myClass.VariableName));
                builder.Replace("->INDEXERSET", String.Format("{0}[\"key\"]", myClass.VariableName));
            }

            builder.Replace("->PROPERTYNAME", prop.PropertyName);

            builder.Replace("->PASCALCUPROPERTYNAME", prop.EnglishName);

            builder.Replace("->PROPERTYTYPE", prop.PropertyType);

            builder.Replace("->XSDPROPERTYTYPE", prop.XsdType);

            builder.Replace("->EXPECTEDPROPERTYVALUE", prop.ExpectedValue);

            builder.Replace("->ORIGINALPROPERTYSIGNATURE", prop.PropertySignature);

            //Static properties are called on the class
            if (!myClass.IsStaticOrShared && !prop.IsStaticOrShared)
            {
                // Either the class or the property being static is enough to switch to the class
                // name, for example Widget.Count instead of the instance variable.
                builder.Replace("->VARIABLENAME", myClass.VariableName);
            }
            else
            {
                builder.Replace("->VARIABLENAME", myClass.ClassName);
            }

            if (prop.CanRead && prop.CanWrite)
            {
                // ->PROPERTYACCESS becomes ReadWrite, ReadOnly or WriteOnly, and the missing
                // accessor's code tag is emptied. A property that can neither be read nor written
                // leaves ->PROPERTYACCESS, ->SETCODE and ->GETCODE as written.
                builder.Replace("->PROPERTYACCESS", "ReadWrite");
            }
            //Remove set block if property is read only
            else if (prop.CanRead)
            {
                builder.Replace("->PROPERTYACCESS", "ReadOnly");
                builder.Replace("->SETCODE", string.Empty);
            }
            //Remove get block if property is write only
            else if (prop.CanWrite)
            {
                builder.Replace("->PROPERTYACCESS", "WriteOnly");
                builder.Replace("->GETCODE", string.Empty);
            }

            return builder;
        }

        /// <summary>
        /// Build a method
        /// </summary>
        /// <param name="parser">The parser being used</param>
        /// <param name="myClass">The class holding the method</param>
        /// <param name="method">The method to test</param>
        /// <param name="methodTemplate">The method template to use</param>
        /// <returns></returns>
        private StringBuilder BuildMethod(BaseParser parser, ClassInfo myClass, MethodInfo method, string methodTemplate)
        {
            //Replaces the parameters - do this before string builder
            methodTemplate = BuildParameters(parser, methodTemplate, method);

            // methodTemplate already has its parameter blocks expanded and ->PARAMETERS filled, so
            // the replacements below never meet parameter tags.
            StringBuilder builder = new StringBuilder(methodTemplate.Length * 2);

            builder.Append(methodTemplate);

            // For a constructor, the call tag becomes a local declaration using LocalName, for
            // example Dim widget As Widget = New Widget for VB or Widget widget = new Widget
            // otherwise. The result, object-call and constructor tags are emptied, and the test
            // name gets a Constructor suffix.
            if (method.IsConstructor)
            {
                //Create the object instead of calling a method
                if (parser.Extension == ".vb")
                {
                    builder.Replace("->METHODCALL", String.Format("Dim {0} As {1} = New {2}", myClass.LocalName, myClass.ClassName, myClass.ClassName));
                }
                else
                {
                    builder.Replace("->METHODCALL", String.Format("{0} {1} = new {2}", myClass.ClassName, myClass.LocalName, myClass.ClassName));
                }

                builder.Replace("->METHODNAME", method.MethodName + "Constructor");
                builder.Replace("->RESULTDECLARATION", string.Empty);
                builder.Replace("->OBJECTCALL", string.Empty);
                builder.Replace("->CONSTRUCTOR", string.Empty);
            }
            else if (method.IsGenericMethod)
            {
                //Generic methods are called with object as type
                string methodName = StringUtil.ReplaceTag(method.MethodName, "<", ">", string.Empty);

                // The part of MethodName from < to > is replaced by an empty string, so a generic
                // name such as Convert<T> becomes Convert.
                builder.Replace("->METHODNAME", methodName);
                // After the name tag is filled, every occurrence of .Convert in the block becomes
                // .Convert<object>, so member-access calls get an explicit type argument.
                builder.Replace("." + methodName, "." + methodName + "<object>");
            }
            else
            {
                builder.Replace("->METHODNAME", method.MethodName);
            }

            builder.Replace("->METHODSUMMARY", method.MethodSummary);

            // A method with no overloads has index 0 and gets no number in its test name, while
            // numbered overloads give names such as Parse1 and Parse2.
            if (method.MethodIndex <= 0)
            {
                builder.Replace("->METHODINDEX", string.Empty);
            }
            else
            {
                builder.Replace("->METHODINDEX", method.MethodIndex.ToString());
            }

            builder.Replace("->ORIGINALMETHOD", method.EnglishName);

            builder.Replace("->METHODSIGNATURE", method.MethodSignature);

            builder.Replace("->RESULTTYPE", method.TestReturnType);

            builder.Replace("->EXPECTEDRESULT", method.ExpectedReturn);

            //Static methods are called on the class
            if (!myClass.IsStaticOrShared && !method.IsStaticOrShared)
            {
                // The same rule as for properties applies: a static class or a static method makes
                // the call go through the class name.
                builder.Replace("->VARIABLENAME", myClass.VariableName);
            }
            else
            {
                builder.Replace("->VARIABLENAME", myClass.ClassName);
            }

            // An empty TestReturnType means nothing to check, so the result markers become the
            // literal //. Otherwise the parser's ExpectedDefinition, with type and expected value
            // filled in, replaces all three spellings of the assert tag.
            if (method.TestReturnType.Length == 0)
            {
                //No return value to check
                builder.Replace("->COMMENTRESULT", "//");
                builder.Replace("->RETURNBEGIN", "//");
                builder.Replace("->RETURNEND", "//");
            }
            else
            {
                string expectedDefinition = parser.ExpectedDefinition.Replace("->RESULTTYPE", method.TestReturnType);
                expectedDefinition = expectedDefinition.Replace("->EXPECTEDRESULT", method.ExpectedReturn);

                builder.Replace("->jsassertmethod", expectedDefinition);

                builder.Replace("->assertmethod", expectedDefinition);

                builder.Replace("->AssertMethod", expectedDefinition);
            }

            // When no value is returned, the result tags become // and RESULTDESCRIPTION gets a
            // note, leaving ->RESULTNOTE unreplaced. When a value is returned, ->RESULTCOMMENT and
            // ->RESULTNOTE get fixed text, while ->RESULTVARIABLE, ->ASSIGNMENTOFRETURN,
            // ->RESULTASSERT, ->RESULTCHECK and ->RESULTDESCRIPTION stay as written.
            if (method.TestReturnType.Length == 0)
            {
                builder.Replace("->ASSIGNMENTOFRETURN", "//");
                builder.Replace("->RESULTVARIABLE", "//");
                builder.Replace("->RESULTASSERT", "//");
                builder.Replace("->RESULTCOMMENT", "//");
                builder.Replace("->RESULTCHECK", "//");
                builder.Replace("->RESULTDESCRIPTION", "No return value");
            }
            else
            {
                string resultsDefinition = parser.ResultsDefinition.Replace("->RESULTTYPE", method.TestReturnType);
                resultsDefinition = resultsDefinition.Replace("->EXPECTEDRESULT", method.ExpectedReturn);

                builder.Replace("->jsresultmethod", resultsDefinition);
                builder.Replace("->resultmethod", resultsDefinition);
                builder.Replace("->ResultMethod", resultsDefinition);
                builder.Replace("->RESULTCOMMENT", "Check the result");
                builder.Replace("->RESULTNOTE", "Verify the returned value");
            }

            return builder;
        }


        /// <summary>
        /// Replace the parameters to the methods
        /// </summary>
        /// <param name="parser">The parser being used</param>
        /// <param name="methodTemplate">The method template being used</param>
        /// <param name="method">The original method</param>
        /// <returns>The method template with the parameters</returns>
        private string BuildParameters(BaseParser parser, string methodTemplate, MethodInfo method)
        {
            bool parameterStart;

            //Get the template between parameter begin and end
            string template = StringUtil.StringBetween(methodTemplate,
                                parser.LineComment + "->PARAMBEGIN",
                                parser.LineComment + "->PARAMEND");

            //Replace the parameters passed to the method
            methodTemplate = methodTemplate.Replace("->PARAMETERS",
                                StringUtil.TakeOffEnd(BuildParameterValues(method).ToString(), ", "));

            //Keep looping until we don't have a PARAMBEGIN Tag
            while (template.Length > 0)
            {
                // Each pass takes the first PARAMBEGIN/PARAMEND block, trims it and ends it with
                // one CRLF. It then appends one copy per parameter with that parameter's tags
                // filled, and ReplaceTag puts the copies in place of the block. For parameters a
                // and b, a block holding ->PARAMNAME yields two lines, a then b. The loop ends
                // only when StringBetween returns an empty string.
                template = String.Format("{0}\r\n", template.Trim());

                // With no parameters, nothing is appended and the block is replaced by an empty
                // string.
                StringBuilder theParams = new StringBuilder(template.Length * method.Parameters.Count);
                parameterStart = true;

                foreach (ParameterInfo prop in method.Parameters)
                {
                    if (!parameterStart)
                    {
                        theParams.Append("");
                    }
                    parameterStart = false;

                    // Replace works on the whole builder, but earlier copies have already had
                    // their tags replaced, so only the copy just appended changes.
                    theParams.Append(template);

                    theParams.Replace("->PARAMTYPE", prop.ParameterType);

                    theParams.Replace("->PARAMNAME", prop.ParameterName);

                    theParams.Replace("->PARAMVALUE", prop.ParameterValue);

                    theParams.Replace("->PARAMMAXVALUE", prop.ParameterMaxValue);

                    if (parser.Extension == ".vb")
                    {
                        // ->PARAMREF is filled only for VB, with ByVal; for other parsers the tag
                        // stays in the text.
                        theParams.Replace("->PARAMREF", "ByVal");
                    }

                    theParams.Replace("->PARAMMINVALUE", prop.ParameterMinValue);

                    theParams.Replace("->PARAMNULL", prop.ParameterNullValue);
                } //End for parameter loop

                methodTemplate = StringUtil.ReplaceTag(methodTemplate,
                                                       parser.LineComment + "->PARAMBEGIN",
                                                       parser.LineComment + "->PARAMEND",
                                                       theParams.ToString());

                //Get the template between parameter begin and end
                template = StringUtil.StringBetween(methodTemplate,
                            parser.LineComment + "->PARAMBEGIN",
                            parser.LineComment + "->PARAMEND");
            }
            return methodTemplate;
        }



        /// <summary>
        /// Construct the parameters passed to a method
        /// </summary>
        /// <param name="method">The MethodInfo object</param>
        /// <returns>A stringbuilder of the parameters</returns>
        private StringBuilder BuildParameterValues(MethodInfo method)
        {
            // Builds the argument list for ->PARAMETERS from each parameter's Reference text, its
            // name and ", ". For example, names x and y with empty Reference give "x, y, ", whose
            // trailing separator BuildParameters passes to TakeOffEnd. No parameters give an empty
            // string.
            StringBuilder b = new StringBuilder(1024);

            foreach (ParameterInfo prop in method.Parameters)
            {
                b.Append(prop.Reference);
                b.Append(prop.ParameterName);
                b.Append(", ");
            }

            return b;
        }




        /// <summary>
        /// Returns the first parser whose Extension equals the given one using ==, so the match is
        /// case-sensitive. No match throws, which ends GenerateTests for all remaining files.
        /// </summary>
        private BaseParser GetParser(IList<BaseParser> list, string extension)
        {
            foreach (BaseParser e in list)
            {
                if (e.Extension == extension)
                {
                    return e as BaseParser;
                }
            }

            throw new Exception("No parser found for the file extension " + extension);
        }

        /// <summary>
        /// Sorts each class's properties by PropertyName and methods by MethodName, ascending,
        /// through GenericComparer. SetMethodIndex depends on this, since it only recognises
        /// overloads that sit next to each other.
        /// </summary>
        private void SortClass(List<ClassInfo> classes)
        {
            foreach (var e in classes)
            {
                e.Properties.Sort(new GenericComparer<PropertyInfo>("PropertyName", "ASC", null));
                e.Methods.Sort(new GenericComparer<MethodInfo>("MethodName", "ASC", null));
            }
        }


        /// <summary>
        /// Numbers overloads by comparing neighbours in the sorted list. A name that differs from
        /// the previous one gets 1 if the next method shares it and 0 otherwise, and a repeat gets
        /// the previous index plus 1. Sorted A, B, B, B, C gives 0, 1, 2, 3, 0. The first method
        /// always gets 0, so A, A gives 0, 1 and the tests are named A and A1.
        /// </summary>
        private void SetMethodIndex(List<ClassInfo> classes)
        {
            foreach (var e in classes)
            {
                //Index methods
                for (var x = 0; x < e.Methods.Count; x++)
                {
                    if (x > 0)
                    {
                        if (e.Methods[x - 1].MethodName != e.Methods[x].MethodName)
                        {
                            //First of several overloads
                            if (x < e.Methods.Count - 1 && e.Methods[x].MethodName == e.Methods[x + 1].MethodName)
                            {
                                e.Methods[x].MethodIndex = 1;
                            }
                            else
                            {
                                e.Methods[x].MethodIndex = 0;
                            }
                        }
                        else
                        {
                            e.Methods[x].MethodIndex = e.Methods[x - 1].MethodIndex + 1;
                        }
                    }
                    else
                    {
                        e.Methods[x].MethodIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the 1-based dot-separated segment of the namespace, or an empty string for a
        /// null or empty namespace or an out-of-range part. For Alpha.Beta.Gamma, part 1 gives
        /// Alpha and part 2 gives Beta, while for Alpha, part 2 gives an empty string.
        /// </summary>
        private string GetNamespacePart(string nameSpace, int part)
        {
            if (string.IsNullOrEmpty(nameSpace))
            {
                return string.Empty;
            }

            string[] parts = nameSpace.Split('.');

            if (part < 1 || part > parts.Length)
            {
                return string.Empty;
            }

            return parts[part - 1];
        }
    }
}
