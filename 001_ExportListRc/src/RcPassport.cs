/*
 * Data classes for the package passport, which the tests read back from rc.xml with XmlSerializer,
 * so each field name is the XML element name. Fields are nullable where a card may lack the value,
 * and nested classes hold the document group, the security level, the signers, the executors and
 * the exported files.
 */
using System;
using System.Collections.Generic;

namespace ExportListRc
{
	/// <summary>
	/// Паспорт пакета РК (rc.xml)
	/// </summary>
	public class RcPassport
	{
		public int KIND_DOC;
		public DocGroupInfo DOC_GROUP;
		public DateTime? DOC_DATE;
		public int? DOC_YEAR;
		public int? ORDER_NUM;
		public string FREE_NUM;
		public string ANNOTAT;
		public string CONSISTS;
		public string SPECIMEN;
		public SecurLevelInfo SECURLEVEL;
		public DateTime? PLAN_DATE;
		public DateTime? FACT_DATE;
		public string NOTE;
		public bool? NOTHARDCOPY;
		public bool? CITO;
		public bool? E_DOCUMENT;
		public int? ACCESS_MODE;
		public List<DocSignInfo> DOC_SING;
		public List<DocExeInfo> DOC_EXE;
		public List<FileInfo> FILES;
	}

	public class DocGroupInfo
	{
		public string DUE;
		public string NAME;
	}

	public class SecurLevelInfo
	{
		public int? ISN;
		public string NAME;
	}

	public class DocSignInfo
	{
		public string DUE;
		public string PERSON;
		public int? ORDERNUM;
	}

	public class DocExeInfo
	{
		public string DUE;
		public string PERSON;
		public int? ORDERNUM;
	}

	/// <summary>
	/// Inside this namespace FileInfo means this class rather than System.IO.FileInfo, so code here
	/// that needs the IO class must qualify it.
	/// </summary>
	public class FileInfo
	{
		public int ISN;
		public string FILE_NAME;
		public string DESCRIPTION;
		public bool? LOCK_FLAG;
		public bool DONTDEL_FLAG;
		public int ORDERNUM;
		public SecurLevelInfo SECURLEVEL;
	}
}
