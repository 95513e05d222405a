using System;
using System.IO;

/// <summary>
/// Resources embedded in the helper assembly.
/// </summary>
internal static class Global
{
	/// <summary>
	/// Reads the named resource as text; false when the assembly holds none of that name.
	/// </summary>
	public static bool GetResourceString(string strName, ref string strText)
	{
		Stream stream = typeof(Global).Assembly.GetManifestResourceStream(strName);
		if (stream == null)
			return false;

		using (StreamReader reader = new StreamReader(stream))
		{
			strText = reader.ReadToEnd();
		}
		return true;
	}
}
