// Заглушка вместо Microsoft.Office.Interop.Word, которой здесь нет: только два имени,
// которые импортирует ExportRc.cs; Word код не вызывает.
namespace Microsoft.Office.Interop.Word
{
	public interface Application { }

	public interface Range { }
}
