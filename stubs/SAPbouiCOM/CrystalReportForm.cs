// Stand-in for the ERP client's UI API (Interop.SAPbouiCOM): the client's own "open a Crystal report" entry (menu 4873) and its form.
namespace SAPbouiCOM
{
    /// <summary>
    /// Menu 4873 opens a form with the file edit box 410000004, OK 410000001 (previews the file: printed as
    /// "PREVIEW: &lt;file&gt;") and Cancel 410000002 (closes the form). Install adds the entry once.
    /// </summary>
    public static class CrystalReportForm
    {
        const string MenuUID = "4873", FormType = "410000100", EditUID = "410000004", OkUID = "410000001", CancelUID = "410000002";

        public static void Install(Application app)
        {
            lock (Application.Sync)
            {
                if (app.Menus.Exists(MenuUID))
                    return;
                app.Menus.Item("4864").SubMenus.Add(MenuUID, "Crystal Reports", BoMenuType.mt_STRING, -1);
            }
            app.MenuEvent += (ref MenuEvent e, out bool bubble) =>
            {
                bubble = true;
                if (e.MenuUID != MenuUID || e.BeforeAction)
                    return;
                Form form = app.Forms.AddEx(new FormCreationParams { FormType = FormType });
                form.Title = "Crystal Reports";
                form.Items.Add(EditUID, BoFormItemTypes.it_EDIT);
                form.Items.Add(OkUID, BoFormItemTypes.it_BUTTON).Specific.Caption = "OK";
                form.Items.Add(CancelUID, BoFormItemTypes.it_BUTTON).Specific.Caption = "Cancel";
                form.Visible = true;
            };
            app.ItemEvent += (string formUID, ref ItemEvent e, out bool bubble) =>
            {
                bubble = true;
                if (e.FormTypeEx != FormType || e.EventType != BoEventTypes.et_ITEM_PRESSED || e.BeforeAction)
                    return;
                Form form = app.Forms.Item(formUID);
                if (e.ItemUID == OkUID)
                    Host.Print("PREVIEW", form.Items.Item(EditUID).Get());
                else if (e.ItemUID == CancelUID)
                    form.Close();
            };
        }
    }
}
