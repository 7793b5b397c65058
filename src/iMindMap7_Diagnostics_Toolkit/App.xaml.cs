namespace iMindMap7_Diagnostics_Toolkit
{
    public partial class App : System.Windows.Application
    {
    }
}
