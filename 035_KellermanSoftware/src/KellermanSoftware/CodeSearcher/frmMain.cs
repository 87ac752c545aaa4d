using KellermanSoftware.CodeSearcher.Logic.Controllers;
using KellermanSoftware.CodeSearcher.Logic.Helpers;
using KellermanSoftware.CodeSearcher.Logic.Models;
using KellermanSoftware.CodeSearcher.Logic.Views;
using com.kellermansoftware.common;
using com.kellermansoftware.common.Forms;
using KellermanSoftware.CodeSearcher.LexerStyles;
using System.Windows.Forms;

namespace KellermanSoftware.CodeSearcher
{
    public partial class frmMain : ComponentFactory.Krypton.Toolkit.KryptonForm, ICodeSearcherView
    {
    }
}
