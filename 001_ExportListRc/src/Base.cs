using EOSENVIRONMENTLib;

namespace ExportListRc
{
	/// <summary>
	/// Обращение к системе «Дело»
	/// </summary>
	internal static class Base
	{
		public static dynamic GetRc(int kind, int isn)
		{
			return Cards.GetRc(kind, isn);
		}
	}
}
