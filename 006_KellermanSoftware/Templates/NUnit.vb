'$BeginHelp$
' NUnit test template for VB.NET. The generator fills in the tags written as $Name$:
' class tags ($ClassName$, $ClassVariableName$...), one test a property between the
' Properties marks, one test a method between the Methods marks, one line a parameter
' between the Parameters marks. These help lines are left out of the generated file.
'$EndHelp$
' $FileName$ - generated $DateShort$ by $UserName$
' Tests of $AssemblyEnglishName$ ($AssemblyName$), project $Project$ of $CompanyName$
Imports System
Imports NUnit.Framework
'$Includes$

Namespace $Namespace$.Tests

    ''' <summary>
    ''' Tests of $ClassEnglishName$: $ClassSummary$
    ''' </summary>
    <TestFixture()>
    Public Class $ClassName$Test

        Private $ClassVariableName$ As $ClassName$

        <SetUp()>
        Public Sub SetUp()
            $ClassVariableName$ = New $ClassName$()
        End Sub

        '$BeginProperties$
        ''' <summary>
        ''' $PropertyEnglishName$ ($PropertyAccess$, $XsdType$): $PropertySummary$
        ''' </summary>
        <Test()>
        Public Sub $PropertyName$Test()
            Dim expected As $PropertyType$ = $ExpectedValue$
            $ClassVariableName$.$PropertyName$ = expected
            Assert.AreEqual(expected, $ClassVariableName$.$PropertyName$)
        End Sub
        '$EndProperties$

        '$BeginMethods$
        ''' <summary>
        ''' $MethodEnglishName$: $MethodSignature$
        ''' $MethodSummary$
        ''' </summary>
        <Test()>
        Public Sub $MethodName$Test$MethodIndex$()
            '$BeginParameters$
            Dim $ParameterName$ As $ParameterType$ = $ParameterValue$
            '$EndParameters$
            $ExpectedDefinition$
            $ResultsDefinition$ = $ClassVariableName$.$MethodName$($ParametersValues$)
            Assert.AreEqual(expected, $Results$)
        End Sub
        '$EndMethods$

    End Class

End Namespace
