// Заглушка вместо COM-библиотеки системы «Дело» (EOSENVIRONMENTLib), которой здесь нет.
// Карточки РК всех видов читаются из XML-файла, путь к которому задает переменная окружения DELO_DATA;
// содержимое файла РК - файл с именем Name рядом с ним, а без такого файла Contents = DBNull.Value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EOSENVIRONMENTLib
{
	public class Cards
	{
		[XmlElement("Rc")]
		public List<Rc> Items = new List<Rc>();

		/// <summary>
		/// Карточка вида kind с данным ISN; если ее нет - карточка без Isn
		/// </summary>
		public static Rc GetRc(int kind, int isn)
		{
			var data = Environment.GetEnvironmentVariable("DELO_DATA");
			Cards cards;
			using (var stream = File.OpenRead(data))
				cards = (Cards)new XmlSerializer(typeof(Cards)).Deserialize(stream);
			var rc = cards.Items.FirstOrDefault(item => item.Kind == kind && item.Isn == isn) ?? new Rc();
			var folder = Path.GetDirectoryName(Path.GetFullPath(data));
			foreach (var file in rc.Files)
			{
				var source = Path.Combine(folder, file.Name);
				file.Contents = File.Exists(source) ? new Contents { Source = source } : (object)DBNull.Value;
			}
			return rc;
		}
	}

	public class Rc
	{
		public int Kind;
		public int? Isn;
		public string RegNum;
		public DateTime? DocDate;
		public int? DocYear;
		public int? OrderNum;
		public string Contents;
		public string Consist;
		public string Specimen;
		public Item Security = new Item();
		public DateTime? PlanDate;
		public DateTime? FactDate;
		public string Note;
		public bool? NotHardCopy;
		public bool? Cito;
		public bool? EDocument;
		public int? AccessMode;
		public Item DocGroup = new Item();
		[XmlElement("PersonSigns")]
		public List<PersonSign> PersonSigns = new List<PersonSign>();
		[XmlElement("Executors")]
		public List<Executor> Executors = new List<Executor>();
		[XmlElement("Files")]
		public List<RcFile> Files = new List<RcFile>();
	}

	/// <summary>
	/// Элемент справочника: гриф, группа документов, должностное лицо
	/// </summary>
	public class Item
	{
		public int? Isn;
		public string DCode;
		public string Name;
	}

	public class PersonSign
	{
		public Item Who_Sign = new Item();
		public int? OrderNum;
	}

	public class Executor
	{
		public Item Person = new Item();
		public int? OrderNum;
	}

	public class RcFile
	{
		public int Isn;
		public string Descript;
		public bool? Lock_Flag;
		public Item Security = new Item();
		public string Name;
		[XmlElement("EDS")]
		public List<Eds> EDS = new List<Eds>();
		[XmlIgnore]
		public object Contents;
	}

	public class Contents
	{
		public string Source;
		public bool Prepared;

		public string Name
		{
			get { return Path.GetFileName(Source); }
		}

		public void Prepare(string folder)
		{
			File.Copy(Source, Path.Combine(folder, Name), true);
			Prepared = true;
		}
	}

	public class Eds
	{
		public int Isn;
		public byte[] Data;

		public void SaveToFile(string path)
		{
			File.WriteAllBytes(path, Data);
		}
	}
}
