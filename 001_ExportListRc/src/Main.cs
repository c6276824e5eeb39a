/*
 * A form collects an export folder, a card kind and a list of ISNs, and Export loads each card,
 * logs its number and group, and for kind 3 writes the package into the folder. The static LOG is
 * shared: Export points its file at export.log in that folder, and the form mirrors every written
 * line into its list box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ARM;

namespace ExportListRc
{
	public class Main : Form
	{
		public static Log LOG = new Log();

		public static string ExportPath;

		private TextBox path = new TextBox { Text = "Export" };
		private NumericUpDown kind = new NumericUpDown { Minimum = 1, Maximum = 3, Value = 3 };
		private TextBox list = new TextBox { Multiline = true, Height = 100, ScrollBars = ScrollBars.Vertical };
		private Button export = new Button { Text = "Выгрузить" };
		private ListBox log = new ListBox { Dock = DockStyle.Fill };

		public Main()
		{
			Text = "Выгрузка РК";
			Size = new System.Drawing.Size(600, 500);
			Controls.Add(log);
			foreach (var control in new Control[] { export, list, new Label { Text = "ISN РК (по одному в строке)" },
				kind, new Label { Text = "Вид РК (1-3)" }, path, new Label { Text = "Папка выгрузки" } })
			{
				control.Dock = DockStyle.Top;
				Controls.Add(control);
			}
			export.Click += (sender, e) => Export(path.Text, (int)kind.Value, list.Lines);
			LOG.Written += line => log.Items.Add(line);
		}

		/// <summary>
		/// Выгрузка списка РК в папку
		/// </summary>
		public static void Export(string exportPath, int kind, string[] isns)
		{
			ExportPath = Path.GetFullPath(exportPath);
			CreateDir(ExportPath);
			LOG.FileName = Path.Combine(ExportPath, "export.log");
			foreach (var isn in isns)
			{
				if (isn.Trim() == "")
					continue;
				// A line that is not a number, or a card whose RcNumDate is null, is logged as not
				// found and skipped.
				var rc = int.TryParse(isn, out var number) ? new ExportRc(number, kind) : null;
				if (rc?.RcNumDate == null)
				{
					LOG.Write("РК (ISN = {0}) не найдена", isn.Trim());
					continue;
				}
				LOG.Write("{0} {1}", rc.RcNumDate, rc.DocGroupName);
				// Cards of kinds 1 and 2 are only logged; only kind 3 gets a passport, files and
				// XML.
				if (kind != 3)
					continue;
				rc.CreatePassort();
				rc.ExportFiles();
				rc.SaveXml();
			}
		}

		/// <summary>
		/// Maps both null and DBNull to def, so nvl(DBNull.Value, "") gives "".
		/// </summary>
		public static object nvl(object value, object def = null)
		{
			return value == null || value is DBNull ? def : value;
		}

		public static void CreateDir(string path)
		{
			Directory.CreateDirectory(path);
		}
	}
}
