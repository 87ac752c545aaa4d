//$BeginHelp$
// NUnit test template for C#. The generator fills in the tags written as $Name$:
// class tags ($ClassName$, $ClassVariableName$...), one test a property between the
// Properties marks, one test a method between the Methods marks, one line a parameter
// between the Parameters marks. These help lines are left out of the generated file.
//$EndHelp$
// $FileName$ - generated $DateShort$ by $UserName$
// Tests of $AssemblyEnglishName$ ($AssemblyName$), project $Project$ of $CompanyName$
using System;
using NUnit.Framework;
//$Includes$

namespace $Namespace$.Tests
{
    /// <summary>
    /// Tests of $ClassEnglishName$: $ClassSummary$
    /// </summary>
    [TestFixture]
    public class $ClassName$Test
    {
        private $ClassName$ $ClassVariableName$;

        [SetUp]
        public void SetUp()
        {
            $ClassVariableName$ = new $ClassName$();
        }

        //$BeginProperties$
        /// <summary>
        /// $PropertyEnglishName$ ($PropertyAccess$, $XsdType$): $PropertySummary$
        /// </summary>
        [Test]
        public void $PropertyName$Test()
        {
            $PropertyType$ expected = $ExpectedValue$;
            $ClassVariableName$.$PropertyName$ = expected;
            Assert.AreEqual(expected, $ClassVariableName$.$PropertyName$);
        }
        //$EndProperties$

        //$BeginMethods$
        /// <summary>
        /// $MethodEnglishName$: $MethodSignature$
        /// $MethodSummary$
        /// </summary>
        [Test]
        public void $MethodName$Test$MethodIndex$()
        {
            //$BeginParameters$
            $ParameterType$ $ParameterName$ = $ParameterValue$;
            //$EndParameters$
            $ExpectedDefinition$
            $ResultsDefinition$ = $ClassVariableName$.$MethodName$($ParametersValues$);
            Assert.AreEqual(expected, $Results$);
        }
        //$EndMethods$
    }
}
