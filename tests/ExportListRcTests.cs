using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ExportListRc;
using Xunit;

namespace Tests
{
	public class ExportListRcTests
	{
		// Карточка вида 3 с двумя файлами: с подписью и без содержимого; возвращает папку выгрузки
		static string WriteCards()
		{
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			File.WriteAllText(Path.Combine(dir, "a.txt"), "текст");
			File.WriteAllText(Path.Combine(dir, "cards.xml"), @"<Cards><Rc><Kind>3</Kind><Isn>12</Isn><RegNum>12</RegNum>
				<DocDate>2026-02-01T00:00:00</DocDate><Security><Isn>1</Isn><Name>Общий</Name></Security>
				<DocGroup><Name>Приказы</Name></DocGroup>
				<Files><Isn>21</Isn><Descript>Текст</Descript><Name>a.txt</Name><EDS><Isn>31</Isn><Data>AQID</Data></EDS></Files>
				<Files><Isn>22</Isn><Descript>Скан</Descript><Name>b.pdf</Name></Files></Rc></Cards>");
			Environment.SetEnvironmentVariable("DELO_DATA", Path.Combine(dir, "cards.xml"));
			return Path.Combine(dir, "export");
		}

		static string Export()
		{
			var export = WriteCards();
			Main.Export(export, 3, new[] { "12", "", "99" });
			return export;
		}

		[Fact]
		public void ExportButtonExportsListIntoWindowLog()
		{
			var export = WriteCards();
			using (var form = new Main())
			{
				form.Show();
				// OfType keeps the order in which the controls were added, so the ISN list box
				// comes before the folder box.
				var boxes = form.Controls.OfType<TextBox>().ToArray();
				boxes[0].Text = "12" + Environment.NewLine + "99";
				boxes[1].Text = export;
				form.Controls.OfType<Button>().Single().PerformClick();
				var log = form.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToList();
				Assert.Contains("РК № 12 от 01.02.2026 Приказы", log);
				Assert.Contains("РК (ISN = 99) не найдена", log);
			}
			Assert.True(File.Exists(Path.Combine(export, "12\\", "rc.xml")));
		}

		[Fact]
		public void FoundAndMissingCardsAreLoggedToExportLog()
		{
			var log = File.ReadAllLines(Path.Combine(Export(), "export.log"));
			// The empty line is skipped without a log entry, so the log starts with the found card
			// and ends with 99.
			Assert.EndsWith("РК № 12 от 01.02.2026 Приказы", log.First());
			Assert.EndsWith("РК (ISN = 99) не найдена", log.Last());
		}

		[Fact]
		public void PassportListsExportedFilesOnly()
		{
			var package = Path.Combine(Export(), "12\\");
			var log = File.ReadAllText(Path.Combine(package, "..", "export.log"));
			// No b.pdf lies beside cards.xml, so the stub gives that file DBNull contents; it is
			// logged as unavailable and left out of the passport.
			Assert.Contains("Файл 'Скан' (ISN = 22) не доступен пользователю", log);
			Assert.Contains("У файла Текст изменен гриф на Общий", log);
			Assert.Equal("текст", File.ReadAllText(Path.Combine(package, "a.txt")));
			RcPassport passport;
			using (var stream = File.OpenRead(Path.Combine(package, "rc.xml")))
				passport = (RcPassport)new XmlSerializer(typeof(RcPassport)).Deserialize(stream);
			Assert.Equal("Приказы", passport.DOC_GROUP.NAME);
			Assert.Equal(new DateTime(2026, 2, 1), passport.DOC_DATE);
			var file = Assert.Single(passport.FILES);
			Assert.Equal("a.txt", file.FILE_NAME);
			Assert.Equal(1, file.ORDERNUM);
			Assert.Equal(1, file.SECURLEVEL.ISN);
		}

		[Fact]
		public void SignatureIsSavedBesideItsFile()
		{
			var package = Path.Combine(Export(), "12\\");
			// The signature file is named from the file name, the signature ISN 31 and the .eds
			// extension.
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(package, "a.txt.31.eds")));
		}
	}
}
