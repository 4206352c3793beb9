// Stand-in for the DevExpress controls the page uses (commercial, served by no registry):
// plain Web Forms controls that do what the page asks of them.
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    /// <summary>Lists the items bound from its data source; keeps SelectedIndex and SelectedItem across a postback.</summary>
    public class ASPxComboBox : DropDownList { }

    /// <summary>Raises Click.</summary>
    public class ASPxButton : Button { }

    public class ASPxLabel : Label { }

    public class ASPxTextBox : TextBox { }
}

namespace DevExpress.Web.ASPxTabControl
{
    /// <summary>Holds the controls put inside it.</summary>
    public class ASPxPageControl : Panel { }
}
