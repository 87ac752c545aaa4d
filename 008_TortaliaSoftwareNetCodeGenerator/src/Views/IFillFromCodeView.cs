/*
 * Gives code parsers the source text in Code and the fallback entity name in RootEntity; Project
 * is the only settable member.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{

    public interface IFillFromCodeView 
    {

        string Code { get; }

        string RootEntity { get; }


        CodeGenProject Project { get; set; }
    }
}
