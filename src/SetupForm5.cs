namespace _1258_Manager
{
    /// <summary>
    /// Setup dialog for layout 5 of the 1258; the fields are those of layout 3.
    /// </summary>
    public class SetupForm5 : SetupForm3
    {
        public SetupForm5(ref SetupInfo setupInfo, Form1 mainForm) : base(ref setupInfo, mainForm)
        {
            this.Text = "Setup Info v5";
        }
    }
}
