using System.Collections.Generic;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Torvoza.Common
{
    /// <summary>Texts and captions. The program has one language, so the given text is the text.</summary>
    public static class LanguageManager
    {
        public static string GetLanguage(string code, string language, string text)
        {
            return text;
        }

        /// <summary>Sets each column's caption from the map; hideOthers hides the columns it does not name.</summary>
        public static void GridViewSetCaption(GridView view, string moduleId, Dictionary<string, string> captions, bool hideOthers)
        {
            foreach (GridColumn column in view.Columns)
            {
                if (captions.TryGetValue(column.FieldName, out string caption))
                    column.Caption = caption;
                else if (hideOthers)
                    column.Visible = false;
            }
        }
    }
}
