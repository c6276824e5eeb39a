/*
 * Loads a registration card by kind and isn, then fills the template strings with its number, date
 * and document group name. For kind 3 it also creates a per-card export folder and sets the paths
 * for the XML file and the Word file inside it.
 */
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Word.Application;
using Range = Microsoft.Office.Interop.Word.Range;

namespace ExportListRc
{
	internal partial class ExportRc
	{
		#region ---------- Свойства для шаблонов ----------

		public string RcNumDate;
		public string DocGroupName;

		#endregion ---------- Свойства для шаблонов ----------

		#region ---------- Поля ----------

		private int _isn;
		private int _kind;

		private dynamic rc;

		private RcPassport passport = new RcPassport();

		private string PathRc;
		private string PathRcFull;
		private string PathTemplate;
		private string PathDoc;
		private string PathXml;

		#endregion ---------- Поля ----------

		public ExportRc(int isn, int kind)
		{
			_isn = isn;
			_kind = kind;

			rc = Base.GetRc(kind, isn);

			// If the card has no Isn, both template strings are null and no folder is prepared.
			if (Main.nvl(rc.Isn) == null)
			{
				RcNumDate = null;
				DocGroupName = null;
				return;
			}

			RcNumDate = string.Format("РК № {0} от {1:dd.MM.yyyy}", Main.nvl(rc.RegNum), Main.nvl(rc.DocDate));
			DocGroupName = Main.nvl(rc.DocGroup.Name);

			// Подготовка папки для выгрузки

			if (kind != 3)
			{
				// Only kind 3 gets an export folder, so for other kinds all path fields stay null.
				return;
			}

			// The trailing backslash keeps the combined path a folder path: isn 42 gives "42\"
			// under ExportPath.
			PathRc = isn + "\\";
			PathRcFull = Path.Combine(Main.ExportPath, PathRc);
			Main.CreateDir(PathRcFull);

			PathXml = Path.Combine(PathRcFull, "rc.xml");
			PathDoc = Path.Combine(PathRcFull, "Файл РК.doc");
		}
	}
}
