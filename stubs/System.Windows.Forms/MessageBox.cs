// Stand-in for the Windows Forms message box, which .NET on Linux lacks. The tests run
// ServerManager, whose tag request shows a box when it fails; here the text goes to standard error.
namespace System.Windows.Forms
{
    public enum DialogResult
    {
        None,
        OK
    }

    public static class MessageBox
    {
        public static DialogResult Show(string text)
        {
            Console.Error.WriteLine(text);
            return DialogResult.OK;
        }
    }
}
