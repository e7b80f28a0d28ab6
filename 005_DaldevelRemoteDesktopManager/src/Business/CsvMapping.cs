/*
 * Binds one CSV column, chosen by index, to one property named by propertyName. Apply can convert
 * the text through the optional FormatValueHandler and then sets the property by reflection.
 */
using System.Runtime.CompilerServices;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CsvMapping
	{
		readonly FormatValueHandler onFormatValue;
		readonly string propertyName;
		readonly int valueIndex;

		public CsvMapping(string propertyName, int valueIndex, FormatValueHandler onFormatValue)
		{
			this.propertyName = propertyName;
			this.valueIndex = valueIndex;
			
			if(onFormatValue != null)
			{
				this.onFormatValue += onFormatValue;
			}
		}

		public CsvMapping(string propertyName, int valueIndex) : this(propertyName, valueIndex, null)
		{
		}

		public FormatValueHandler OnFormatValue => onFormatValue;

		public string PropertyName => propertyName;

		public int ValueIndex => valueIndex;

		/// <summary>
		/// The property is looked up on the runtime type of obj, and the value is dropped silently
		/// if no such property exists. Without a handler the raw string is assigned, which fits
		/// only string properties.
		/// </summary>
		public void Apply(object obj, string value)
		{
			var type = obj.GetType();
			object objValue;
			if (OnFormatValue != null)
			{
				objValue = OnFormatValue(value, PropertyName);
			}
			else
			{
				objValue = value;
			}

			var propertyInfo = type.GetProperty(PropertyName);

			if (propertyInfo != null)
			{
				propertyInfo.SetValue(obj, objValue, null);
			}
		}
	}
}
