/*
 * Checks that the ActiveX editor wrapper, never placed on a form, throws
 * AxHost.InvalidActiveXStateException when a member is called.
 */
using System.Windows.Forms;
using AxInstrumentEditorControlEDITMGRLib;
using Xunit;

public class AxWrapperTests
{
    [Fact]
    public void WithoutAnActiveXControlMembersRaiseInvalidActiveXState()
    {
        AxInstrumentEditorControlEditMgr editor = new AxInstrumentEditorControlEditMgr();
        Assert.Throws<AxHost.InvalidActiveXStateException>(() => editor.Initialize(""));
    }
}
