/*
 * Binding that formats values with the current culture and a number format taken from application
 * settings.
 */
using System.Globalization;
using System.Windows.Data;

namespace AddressableStrings.AddressableStringReader.ViewModel
{
	public class CultureAwareBinding : Binding
	{
		public CultureAwareBinding()
		{
			ConverterCulture = CultureInfo.CurrentCulture;
			StringFormat = AddressableStrings.AddressableStringReader.Properties.Settings.Default.SigDigs;
		}

		public string AltFormat
		{
			get
			{
				// For example, "{0:0.0000}" gives (10-1-4)/2 = 2 and so "{0:F2}"; the result is
				// never below one digit.
				int numDigs = System.Math.Max(1, (StringFormat.Length - 1 - StringFormat.IndexOf('.'))/2);
				return string.Format("{{0:F{0}}}", numDigs);
			}
		}
	}
}
