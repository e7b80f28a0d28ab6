/*
 * Turns a list of connection entries into one self-contained HTML page. Export builds the body
 * first through WriteEntries, which sends each entry by its ConnectionType to a GenerateHtml*
 * method; that method writes the title, general, type-specific, custom-field, additional-info and
 * child sections into one shared StringBuilder. The public Get* helpers return markup fragments,
 * and the Write* helpers append whole rows to a caller's builder, so the same row layout is reused
 * everywhere. Sensitive values follow HtmlExportParameters: they are shown encoded when there is
 * no password and unencrypted output is allowed, masked in AdHoc mode, and otherwise encrypted
 * with the export password for the decryptText script that Export puts in the head only when a
 * password is set.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Text;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using Core.Graphics;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Stateless static helper: every method takes the StringBuilder it writes to, so calls can
	/// target either the final body or a temporary builder that is tested for emptiness before it
	/// is wrapped.
	/// </summary>
	public static class HtmlExportManager
	{
		/// <summary>
		/// Builds the whole document. A null parameters object is replaced by defaults before
		/// anything reads it. The body goes into its own builder first and is appended after the
		/// head is complete. The result is one string holding doctype, head (title, charset,
		/// stylesheet, optional script) and body.
		/// </summary>
		public static string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
		{
			if (parameters == null)
			{
				parameters = new HtmlExportParameters();
			}

			StringBuilder html = new StringBuilder();
			StringBuilder body = new StringBuilder();
			// Both descriptor lists are passed down through every section writer, which adds each
			// descriptor it uses at most once.
			List<ConnectionConnectorDescriptor> connectionTypeDescriptors = new List<ConnectionConnectorDescriptor>();
			List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptor = new List<DataEntryConnectionTypeDescriptor>();

			// WriteEntries writes the opening and closing body tags itself, so the body builder
			// holds the complete body element.
			WriteEntries(connections, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, body, parameters);

			string style;
			string css;
			// White and any unlisted appearance value both map to the same stylesheet resource, so
			// a new enum member falls back to the light style until it gets a case here.
			switch (parameters.Appearance)
			{
				case HtmlExportAppearance.Black:
					css = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
					break;
				case HtmlExportAppearance.Dark:
					css = "Daldevel.RemoteDesktopManager.Resources.CSS.dark.ExportHtmlStyleDark.css";
					break;
				case HtmlExportAppearance.White:
					css = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
					break;
				default:
					css = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
					break;
			}
			// The stylesheet text returned here is appended into the head as is, with no escaping.
			style = ReportDescriptor.GetCssText(css, new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true);

			// The title is HTML-encoded because it comes from the caller. No line break is added
			// after the title element, so the meta tag follows it on the same line.
			html.AppendLine("<!doctype html>")
				.AppendLine("<html>")
				.AppendLine("<head>")
				.AppendFormat("<title>{0}</title>", HtmlUtils.HtmlEncode(title))
				.AppendLine("<meta charset=\"UTF-8\">")
				.Append(style)
				.AppendLine();

			// The decryption script is needed only when a non-empty password exists, because that
			// is the only case in which encrypted blocks with decryptText handlers can appear.
			if (!string.IsNullOrEmpty(StringUtils.FromSecureString(parameters.Password)))
			{
				// The embedded script holds %Name% placeholders. Each one is replaced with the
				// matching localized UI string, so the prompts and error messages shown in the
				// page follow the application's language.
				StringBuilder js = new StringBuilder(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js"));
				js.Replace("%PleaseEnterThePassword%", UIResources.lblPleaseEnterThePassword)
					.Replace("%InvalidDecryptionKey%", UIResources.lblInvalidPassword)
					.Replace("%EnterPassword%", UIResources.lblEnterPassword)
					.Replace("%Cancel%", UIResources.butCancel)
					.Replace("%OK%", UIResources.butOk)
					.Replace("%BadKey%", UIResources.lblBadKey)
					.Replace("%DecryptionErrorMaybeBadCipher%", UIResources.lblDecryptionErrorMaybeBadCipher)
					.Replace("%DecryptionErrorMaybeBadKey%", UIResources.lblDecryptionErrorMaybeBadKey)
					.Replace("%InvalidKeySizeSpecified%", UIResources.lblInvalidKeySizeSpecified);

				html.Append(js);
			}
			html.AppendLine("</head>")
				.Append(body)
				.AppendLine("</html>");

			return html.ToString();
		}

		/// <summary>
		/// Returns the header image markup for an entry: either an inline PNG data URI wrapped in
		/// an image tag, or raw SVG text. Returns null for a null connection, and null or empty
		/// when no source yields anything.
		/// </summary>
		public static string GetImageFromConnection(Connection connection)
		{
			string svg = null;
			if (connection == null)
			{
				return null;
			}

			// && binds tighter than ||, so this reads (has custom image with an MD5) OR (no SVG
			// name). For example, an entry with HasImage false but an empty SvgName still takes
			// the PNG path, because no SVG lookup can succeed without a name.
			if (connection.HasImage && !string.IsNullOrEmpty(connection.ImageMD5) || string.IsNullOrEmpty(connection.SvgName))
			{
				svg = $"<image src=\"data:image/png;base64,{GetImageToBase64(GetLargeImage(connection))}\" />";
				return svg;
			}

			// The descriptor may be null. It is only used below for its palette, which then falls
			// back to ImagePaletteType.Default.
			BaseConnectionTypeDescriptor connectionTypeDescriptor = ConnectionTypeManager.GetDescriptor(connection);
			// Default images carrying a colour in their image name are rendered as the named SVG
			// tinted with that colour. When no colour is found, the palette lookup below runs
			// instead.
			if (ImageManager.IsDefaultColoredImage(connection))
			{
				Color color = ImageManager.GetColorFromImageName(connection.ImageName);
				if (color != null)
				{
					svg = ImageResources.GetSvgRaw(connection.SvgName, color);
				}
			}

			if (svg == null)
			{
				svg = ImageResources.GetSvgRaw(connection.SvgName, connectionTypeDescriptor?.ImagePaletteType ?? ImagePaletteType.Default);
			}


			// A built-in SVG wins. Only when none exists for the name are custom SVGs tried,
			// tinted with the hex colour taken from the image name.
			if (!string.IsNullOrEmpty(svg))
			{
				return svg;
			}

			svg = ImageResources.GetCustomSvgRaw(connection.SvgName, CustomImageManager.GetCustomImageColorHex(connection.ImageName));

			// Last fallback is a custom PNG loaded by image name. If that is also missing, the
			// empty or null svg value is returned and the header shows no image.
			if (string.IsNullOrEmpty(svg))
			{
				Image image = CustomImageManager.LoadCustomLargeImage(connection.ImageName);
				if (image != null)
				{
					svg = $"<image src=\"data:image/png;base64,{GetImageToBase64(image)}\" />";
				}
			}

			return svg;
		}

		/// <summary>
		/// Opens a section div but never closes it. Every use must be paired with
		/// WriteItemContentEnd. htmlStyleName is concatenated unencoded into the class attribute.
		/// </summary>
		public static string GetItemContentStart(string htmlStyleName)
		{
			return "<div class=\"data-section-container " + htmlStyleName + "\">";
		}

		/// <summary>
		/// Renders a hidden value for a table cell. It returns empty for empty data or null
		/// parameters, encoded plain text when no password is set and unencrypted output is
		/// allowed, a fixed mask in AdHoc mode, and otherwise an encrypted span plus reveal button.
		/// </summary>
		public static string GetProtectedBlock(string data, HtmlExportParameters parameters)
		{
			if (string.IsNullOrEmpty(data) || parameters == null)
			{
				return string.Empty;
			}

			// This checks the SecureString directly, while Export tests the converted string. Both
			// treat an empty password as "no password".
			if (StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
			{
				return HtmlUtils.HtmlEncode(data);
			}
			else if (parameters.Mode == HtmlExportMode.AdHoc)
			{
				// AdHoc output carries no ciphertext at all, only six &#x25CF; circle entities, so
				// the value cannot be revealed from the page.
				return @"<span class=""encrypted"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
			}

			// A fresh GUID per call gives every encrypted span a distinct element id. The link and
			// the button both pass that id to decryptText, which reads the span's data attribute.
			// The value is HTML-encoded before encryption, so the decrypted text is already safe
			// to insert as markup.
			string id = Guid.NewGuid().ToString();
			return $@"  <span class=""data-action-button"">
                        <span id=""{id}"" data=""{UnsafeEncryptionUtils.GibberishAesEncrypt(HtmlUtils.HtmlEncode(data), StringUtils.FromSecureString(parameters.Password))}"">
                            <a class=""encrypted"" onclick=""javascript:decryptText('{id}')"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>
                        </span>
					    <button class=""ui-button"" onclick=""javascript:decryptText('{id}')"">
						    <svg id=""view"" viewBox=""0 0 72 72"">
						      <path d=""M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z""></path>
						    </svg>
					    </button>
                    </span>";
		}

		/// <summary>
		/// Assembles one row in this order: icon, a label holder containing label then value, and
		/// action. All four pieces are inserted verbatim, so callers must pass markup that is
		/// already encoded. A null or empty piece adds nothing.
		/// </summary>
		public static string GetRow(string label, string value, string icon = "", string action = "")
		{
			StringBuilder row = new StringBuilder();

			row.AppendLine("<div class=\"data-section\">")
				.Append(icon)
				.AppendLine("   <div class=\"data-section--label-holder\">")
				.Append(label)
				.Append(value)
				.AppendLine("    </div>")
				.Append(action)
				.AppendLine("</div>");

			return row.ToString();
		}

		/// <summary>
		/// Wraps pre-built action markup in the right-hand action column of a row. The content is
		/// not encoded.
		/// </summary>
		public static string GetRowAction(string action)
		{
			StringBuilder row = new StringBuilder();

			row.AppendLine("<div class=\"data-section--action\">")
				.Append(action)
				.AppendLine("</div>");

			return row.ToString();
		}

		/// <summary>
		/// action is placed raw inside a double-quoted onclick attribute, so it must not contain
		/// double quotes. WriteRowPassword passes a javascript: call with single-quoted arguments
		/// for this reason.
		/// </summary>
		public static string GetRowActionButton(string action, string svg)
		{
			StringBuilder row = new StringBuilder();

			row.Append(
				"<span class=\"data-action-button\">\n" +
				"\t\t\t\t\t                <button onclick=\"" +
				action +
				"\" class=\"ui-button\" >\n" +
				"\t\t\t\t\t\t                " +
				svg +
				"\n" +
				"\t\t\t\t\t                </button>\n" +
				"                                </span>"
			);

			return row.ToString();
		}

		public static string GetRowActionButtonHref(string href, string svg, bool isEmail = false)
		{
			if (isEmail)
			{
				href = "mailto:" + href + ";";
			}
            
			StringBuilder row = new StringBuilder();

			row.Append(
				"<span class=\"data-action-button\">\n" +
				"\t\t\t\t\t                <a href=\"" +
				HtmlUtils.HtmlEncode(href) +
				"\" target=\"_blank\" class=\"ui-button\">\n" +
				"\t\t\t\t\t\t                " +
				svg +
				"\n" +
				"\t\t\t\t\t                </a>\n" +
				"                                </span>"
			);

			return row.ToString();
		}

		/// <summary>
		/// Looks up the built-in SVG first and then the custom one, both with the same palette.
		/// Returns an icon div, or an empty string when neither lookup yields non-blank text, so
		/// GetRow then renders without an icon.
		/// </summary>
		public static string GetRowIcon(string svgName, ImagePaletteType palette)
		{
			string svg = ImageResources.GetSvgRaw(svgName, palette);
			if (string.IsNullOrEmpty(svg))
			{
				svg = ImageResources.GetCustomSvgRaw(svgName, palette);
			}

			if (!string.IsNullOrWhiteSpace(svg))
			{
				return "<div class=\"data-section--icon\">" + svg + "</div>";
			}

			return string.Empty;
		}

		/// <summary>
		/// The label text and the tooltip are encoded. className goes into the class attribute
		/// unencoded, and an empty title produces an empty title attribute.
		/// </summary>
		public static string GetRowLabel(string label, string className = "", string title = "")
		{
			return "<div title=\"" + HtmlUtils.HtmlEncode(title) + "\" class=\"data-section--label " + className  + "\"><span>" +
				   HtmlUtils.HtmlEncode(label) + "</span></div>";
		}

		/// <summary>
		/// With null or empty rows, the result is an empty string by default, or a single "no data"
		/// row when showWhenNoData is set. Header and cell strings are inserted without encoding,
		/// so callers encode them; WriteCustomFieldSection does this for each cell.
		/// </summary>
		public static string GetRowTable(string[] cols, string[][] rows, bool showWhenNoData = false)
		{
			if (rows == null || !rows.Any())
			{
				if (!showWhenNoData)
				{
					return string.Empty;
				}
				return HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(UIResources.lblNoDataToDisplay), null);
			}

			
			StringBuilder row = new StringBuilder();
			row.Append("<div class=\"table-holder\">")
				.Append("<table class=\"data-section\">")
				.Append("<thead><tr>")
				.Append(string.Join("\r\n", cols.Select(col => "<th>" + col + "</th>"))).Append("</tr></thead>")
				.Append("<tbody>")
				.Append(String.Join("\r\n", rows.Select(cells => "<tr>" + String.Join("\r\n", cells.Select(col => "<td class=\"data-section--value preserveBreaks\">" + col + "</td>")) + "</tr>")))
				.Append("</tbody>")
				.Append("</table>")
				.Append("</div>");
			return row.ToString();
		}

		/// <summary>
		/// Encodes the value, so this is the variant to use for plain user text. GetRowValueRaw is
		/// for markup.
		/// </summary>
		public static string GetRowValue(string value, string className)
		{
			return "<div class=\"data-section--value " + className+ "\">" + HtmlUtils.HtmlEncode(value) +
				   "</div>";
		}

		/// <summary>
		/// Uses the application's configured date format. longDateFormat chooses between the two
		/// formats FormatManager provides. A null date gives an empty string.
		/// </summary>
		public static string GetRowValueDate(DateTime? dateTime, bool longDateFormat = false)
		{
			if (!dateTime.HasValue)
			{
				return string.Empty;
			}

			return dateTime.Value.ToString(FormatManager.GetDateFormat(longDateFormat));
		}

		/// <summary>
		/// Parses with the fixed en-US culture whatever the current culture is, so stored strings
		/// must follow that order. Text that is blank or cannot be parsed yields an empty string
		/// rather than an exception.
		/// </summary>
		public static string GetRowValueDate(string dateTime, bool longDateFormat = false)
		{
			if (string.IsNullOrWhiteSpace(dateTime))
			{
				return string.Empty;
			}

			DateTime date;
			if (DateTime.TryParse(dateTime, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out date))
			{
				return HtmlExportManager.GetRowValueDate(date, longDateFormat);
			}

			return string.Empty;
		}

		/// <summary>
		/// Adds the preserveBreaks class so multi-line descriptions keep their line breaks. Passing
		/// htmlEncode false lets a caller supply markup, which is then inserted verbatim.
		/// </summary>
		public static string GetRowValueDescription(string value, string className, bool htmlEncode = true)
		{
			value = htmlEncode ? HtmlUtils.HtmlEncode(value) : value;
			return "<div class=\"data-section--value preserveBreaks " + className + "\">" + value +
				   "</div>";
		}

		/// <summary>
		/// Link text defaults to the href when text is null. For email the given text is discarded:
		/// the address is shown and the href gets the "mailto:" prefix and trailing ";". Both href
		/// and text are encoded.
		/// </summary>
		public static string GetRowValueHref(string href, string text = null, bool targetBlank = true, bool isEmail = false)
		{
			string h = href;
			if (isEmail)
			{
				text = href;
				h = "mailto:" + href + ";";
			}
			return "<a href=\"" + HtmlUtils.HtmlEncode(h) + "\" " + (targetBlank ? "target=\"_blank\"" : string.Empty) +
				   " class=\"link\">" + HtmlUtils.HtmlEncode(text ?? href) + "</a>";
		}

		/// <summary>
		/// id and data are inserted unencoded into attributes, so data must be attribute-safe
		/// ciphertext and id a GUID string, as WriteRowPassword supplies.
		/// </summary>
		public static string GetRowValuePassword(string data, string id)
		{
			return $@"<span id=""{id}"" data=""{data}"">
                            <a class=""encrypted"" onclick=""javascript:decryptText('{id}')"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>
                        </span>";
		}

		/// <summary>
		/// No encoding: value must already be valid markup, such as a link from GetRowValueHref or
		/// a formatted date.
		/// </summary>
		public static string GetRowValueRaw(string value, string className)
		{
			return "<div class=\"data-section--value " + className + "\">" + value + "</div>";
		}

		/// <summary>
		/// Always uses the default date format, unlike GetRowValueDate, which can choose the long
		/// one. A null date gives an empty string.
		/// </summary>
		public static string ToDateString(DateTime? dateTime)
		{
			if (dateTime.HasValue)
			{
				return dateTime.GetValueOrDefault().ToString(FormatManager.GetDateFormat());
			}

			return string.Empty;
		}

		/// <summary>
		/// Wraps a pre-built section in a section div only when it holds text, so empty sections
		/// leave no empty container behind.
		/// </summary>
		public static void WriteItemContent(StringBuilder section, string htmlStyleName, StringBuilder div)
		{
			if (section == null || string.IsNullOrEmpty(section.ToString()))
			{
				return;
			}

			HtmlExportManager.WriteItemContentStart(htmlStyleName, div);
			div.Append(section);
			HtmlExportManager.WriteItemContentEnd(div);
		}

		/// <summary>
		/// Null builders are ignored here and in WriteItemContentStart. The open and close helpers
		/// must still be called in pairs on the same builder.
		/// </summary>
		public static void WriteItemContentEnd(StringBuilder div)
		{
			div?.Append("</div>");
		}

		public static void WriteItemContentStart(string htmlStyleName, StringBuilder div)
		{
			div?.Append(HtmlExportManager.GetItemContentStart(htmlStyleName));
		}

		/// <summary>
		/// By default blank values produce no row at all. With skipEmpty false a row with an empty
		/// value cell is written. The value is HTML-encoded through GetRowValue.
		/// </summary>
		public static void WriteRow(string className, string label, string value, StringBuilder body, bool skipEmpty = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(value))
			{
				return;
			}

			body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label , className), HtmlExportManager.GetRowValue(value, className)));
		}

		/// <summary>
		/// False values are omitted by default. The localized yes/no text is passed to WriteRow
		/// with skipEmpty true, so an empty localized string would also be dropped.
		/// </summary>
		public static void WriteRowBool(string className, string label, bool value, StringBuilder body, bool skipFalse = true)
		{
			if (skipFalse && value == false)
			{
				return;
			}
			HtmlExportManager.WriteRow(className, label, BusinessManager.LocalizationService.GetYesNo(value), body, true);
		}

		/// <summary>
		/// DateTime.MinValue counts as "no date", just like null. With skipEmpty false, the row is
		/// still written with an empty value cell.
		/// </summary>
		public static void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false, bool skipEmpty = true)
		{
			string dateStr = string.Empty;
			if (date.HasValue && date != DateTime.MinValue)
			{
				dateStr = HtmlExportManager.GetRowValueDate(date, longDateFormat);
			}

			if (skipEmpty && string.IsNullOrEmpty(dateStr))
			{
				return;
			}

			body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), HtmlExportManager.GetRowValueRaw(dateStr, className)));
		}

		public static void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(value))
			{
				return;
			}

			body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), HtmlExportManager.GetRowValueDescription(value, className, htmlEncode)));
		}

		/// <summary>
		/// Writes a link row with an optional left icon and an "open" button that uses the same
		/// target. Only a className of exactly "Email" switches both the link and the button to
		/// mailto form.
		/// </summary>
		public static void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.Black, bool skipEmpty = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(href))
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(href))
			{
				HtmlExportManager.WriteRow(className, label, string.Empty, body);
			}

			string open_web_svg = ImageResources.GetSvgRaw(SvgNames.OpenWeb, ImagePaletteType.Black);

			body.Append(
				HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className),
					HtmlExportManager.GetRowValueRaw(HtmlExportManager.GetRowValueHref(href, null, true, String.Equals(className, "Email")), className),
					HtmlExportManager.GetRowIcon(svgName, palette),
					HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(href, open_web_svg, String.Equals(className, "Email")))));
		}

		/// <summary>
		/// Nothing is written unless there is a value and the parameters ask for connection
		/// passwords. Otherwise the value cell is plain encoded text, an encrypted span with a
		/// reveal button, or a fixed mask, chosen by password, allowRevealPassword and Mode.
		/// </summary>
		public static void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false)
		{
			if (string.IsNullOrEmpty(value) || parameters == null || !parameters.IncludeConnectionPassword)
			{
				return;
			}

			string data = string.Empty;
			string action = null;

			// Plain output needs both an empty export password and explicit permission for
			// unencrypted passwords. Having only one of the two never produces plain text.
			if (StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
			{
				data = GetRowValueRaw(HtmlUtils.HtmlEncode(value), className);
			}
			else if (allowRevealPassword && parameters.Mode != HtmlExportMode.AdHoc)
			{
				// Same scheme as GetProtectedBlock: one GUID ties the encrypted span and the
				// action button to the same decryptText target.
				string id = Guid.NewGuid().ToString();
				string js = $"javascript:decryptText('{id}')";
				data = GetRowValueRaw(GetRowValuePassword(UnsafeEncryptionUtils.GibberishAesEncrypt(HtmlUtils.HtmlEncode(value), StringUtils.FromSecureString(parameters.Password)), id), className);

				string view_icon_svg =
					"<svg id=\"view\" viewBox=\"0 0 72 72\">\n" +
					"\t\t\t\t\t\t              <path d=\"M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z\"></path>\n" +
					"\t\t\t\t\t\t            </svg>";

				// The reveal button goes into the row's action column, separate from the masked
				// value link, and both trigger the same decryption.
				action = GetRowAction(GetRowActionButton(js, view_icon_svg));
			}
			else if (parameters.Mode == HtmlExportMode.AdHoc)
			{
				// When a password is set, allowRevealPassword is false and the mode is not AdHoc,
				// no branch matches, so data stays empty and the row shows only its label.
				data = @"<span class=""encrypted"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
			}

			// action remains null except in the reveal branch, and GetRow appends nothing for it.
			body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), data, "", action));
		}

		/// <summary>
		/// Writes a phone number as a "tel:" link that displays the raw number, with a call button
		/// using the same href. The phone icon markup is embedded here rather than looked up.
		/// </summary>
		public static void WriteRowPhone(string className, string label, string phone, StringBuilder body, bool skipEmpty = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(phone))
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(phone))
			{
				HtmlExportManager.WriteRow(className, label, string.Empty, body);
			}

			string phone_svg =
				"<svg id=\"phone\" viewBox=\"0 0 72 72\">\n" +
				"                                  <path d=\"M48.9 42.5l-5.6 4.8c-1.1-.7-2.7-1.8-4.9-3.6-2.1-1.8-4.3-3.9-6.6-6.2-1.1-1.2-2.1-2.3-3-3.3L24.9 38c.9 1 1.9 2.1 3 3.3 2.4 2.5 4.8 4.7 7 6.6 4.8 4 7.4 5.2 7.7 5.3l1.5.6 5.2-4.5 8.1 5.2c-3.3 2.9-6.8 5.6-8.3 6-1.6-.1-12.8-3.2-25.4-15.9-10.7-10.9-12-20.4-12.1-22.7 1.9-3.6 4.7-6.4 6.6-8.2l5.2 9.1-5.3 4.7.7 1.8c.1.2.6 1.3 1.7 3l8.2-7 1.5-1.3L19.9 5.7l-2.4 1.7c-.3.2-7.3 5.1-11.1 12.7l-.3.5v.6c0 .5-.3 13 13.8 27.2C33 61.5 45.6 65.9 49.3 65.9c.3 0 .6 0 .8-.1 4.2-.8 11.5-7.7 13.7-9.8l2.4-2.4-17.3-11.1z\"></path>\n" +
				"                                </svg>";

			string phone_href = "tel:" + phone;
			body.Append(
				HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className),
					HtmlExportManager.GetRowValueRaw(HtmlExportManager.GetRowValueHref(phone_href, phone), className)
					, "",
					HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(phone_href, phone_svg, false))));
		}

		public static void WriteRowRaw(string className, string label, string value, StringBuilder body, bool skipEmpty = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(value))
			{
				return;
			}

			body.Append(HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className), HtmlExportManager.GetRowValueRaw(value, className)));
		}

		/// <summary>
		/// Same layout as WriteRowPhone, but with a "callto:" scheme, so a phone number or a user
		/// name works as the target. The icon comes from the built-in SVG set.
		/// </summary>
		public static void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body, bool skipEmpty = true)
		{
			if (skipEmpty && string.IsNullOrWhiteSpace(phoneOrUsername))
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(phoneOrUsername))
			{
				HtmlExportManager.WriteRow(className, label, string.Empty, body);
			}

			string skype_svg = ImageResources.GetSvgRaw(SvgNames.Skype, ImagePaletteType.Black);

			string phone_href = "callto:" + phoneOrUsername;
			body.Append(
				HtmlExportManager.GetRow(HtmlExportManager.GetRowLabel(label, className),
					HtmlExportManager.GetRowValueRaw(HtmlExportManager.GetRowValueHref(phone_href, phoneOrUsername, true, false), className), "",
					HtmlExportManager.GetRowAction(HtmlExportManager.GetRowActionButtonHref(phone_href, skype_svg, false))));
		}
		/// <summary>
		/// Null input and lists that contain only blank items produce no row. Otherwise every item
		/// becomes an encoded tag span, blanks included. The row class is the given class name plus
		/// "Tag", and the content goes through WriteRowRaw because it is already markup.
		/// </summary>
		public static void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
		{
			if (ilist == null)
			{
				return;
			}
			List<string> list = ilist.ToList();

			if (list.All(string.IsNullOrWhiteSpace))
			{
				return;
			}

			StringBuilder tags = new StringBuilder();
			list.ForEach(x => { tags.Append("<span class=\"KeywordTag\">" + HtmlUtils.HtmlEncode(x) + "</span>"); });

			HtmlExportManager.WriteRowRaw($"{className} Tag", label, tags.ToString(), body);
		}

		/// <summary>
		/// Writes the header block for one entry: the image markup is inserted raw, while the title
		/// and subtitle are encoded.
		/// </summary>
		public static void WriteTitleSection(string title, string subTitle, string image, StringBuilder body)
		{
			body.AppendLine("<div class=\"dashboard-header\">")
				.Append("<div class=\"image-container\">\n" +
				        "                        " + image + "\n" +
				        "\t                </div>\n" +
				        "\t                <span class=\"dashboard-header_title\">\n" +
				        "\t\t                <span class=\"title-style\">" + HtmlUtils.HtmlEncode(title) + "</span>\n" +
				        "\t\t                <small>" + HtmlUtils.HtmlEncode(subTitle) + "</small>\n" +
				        "\t                </span>")
				.AppendLine("</div>");
		}

		/// <summary>
		/// Produces no markup for an empty message. Otherwise the tooltip reads "user | message",
		/// and stateTitle is inserted unencoded as the visible text.
		/// </summary>
		private static string AppendWarningMessage(string message, string user, string stateTitle, string stateColor)
		{
			if (string.IsNullOrEmpty(message))
			{
				return string.Empty;
			}

			return "<div title=\"" + HtmlUtils.HtmlEncode(user + " | " + message) + "\" class=\"ui-messages " + stateColor + "\">\n" +
			       "                        <span class=\"icon-warning\"></span>\n" +
			       "                        <span class=\"ui-messages-detail\">" +
			       stateTitle + "</span>\n" +
			       "                    </div>";
		}

		/// <summary>
		/// Unlike AppendWarningMessage, this always renders. The tooltip is authorizedBy alone, or
		/// "authorizedBy | message" when a message exists.
		/// </summary>
		private static string AppendTemporaryAccessWarningMessage(string message, string authorizedBy, string stateTitle, string stateColor)
		{
			string title = authorizedBy;
			if (!string.IsNullOrEmpty(message))
			{
				title += " | " + message;
			}


			return "<div title=\"" + HtmlUtils.HtmlEncode(title) + "\" class=\"ui-messages " + stateColor + "\">\n" +
			       "                        <span class=\"icon-warning\"></span>\n" +
			       "                        <span class=\"ui-messages-detail\">" +
			       stateTitle + "</span>\n" +
			       "                    </div>";
		}

		/// <summary>
		/// Variables are resolved at level 0 on a separate connection value used for every section.
		/// The original connection is still passed to WriteSubConnectionSection, because that
		/// method resolves each child itself at level 1.
		/// </summary>
		private static void GenerateHtmlConnection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
		{
			bool isAdHoc = parameters.Mode == HtmlExportMode.AdHoc;
			Connection connectionToWrite = VariableManager.ApplyVariables(false, isAdHoc, connection, 0);
			WriteTitleSection(connectionToWrite, body, parameters);
			WriteGeneralSectionConnection(connectionToWrite, body);
			WriteConnectionSection(connectionToWrite, body, connectionTypeDescriptors, parameters);
			WriteCustomFieldSection(connectionToWrite, body, parameters);
			WriteAdditionalInfoSection(connectionToWrite, body);
			WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
		}

		/// <summary>
		/// Contacts are written without variable resolution and use the contact general section,
		/// which omits vault and expiration rows.
		/// </summary>
		private static void GenerateHtmlContact(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
		{
			bool isAdHoc = parameters.Mode == HtmlExportMode.AdHoc;
			WriteTitleSection(connection, body, parameters);
			WriteGeneralSectionContact(connection, body);
			WriteConnectionSection(connection, body, connectionTypeDescriptors, parameters);
			WriteCustomFieldSection(connection, body, parameters);
			WriteAdditionalInfoSection(connection, body);
			WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
		}

		/// <summary>
		/// Credentials follow exactly the same section sequence and variable resolution as
		/// connections.
		/// </summary>
		private static void GenerateHtmlCredential(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
		{
			bool isAdHoc = parameters.Mode == HtmlExportMode.AdHoc;
			Connection connectionToWrite = VariableManager.ApplyVariables(false, isAdHoc, connection, 0);
			WriteTitleSection(connectionToWrite, body, parameters);
			WriteGeneralSectionConnection(connectionToWrite, body);
			WriteConnectionSection(connectionToWrite, body, connectionTypeDescriptors, parameters);
			WriteCustomFieldSection(connectionToWrite, body, parameters);
			WriteAdditionalInfoSection(connectionToWrite, body);
			WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
		}

		/// <summary>
		/// Data entries are written without variable resolution. Their type-specific content comes
		/// from the data-entry descriptors instead of the connection connector.
		/// </summary>
		private static void GenerateHtmlDataEntry(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
		{
			bool isAdHoc = parameters.Mode == HtmlExportMode.AdHoc;
			WriteTitleSection(connection, body, parameters);
			WriteGeneralSectionDataEntry(connection, body);
			WriteDataEntrySection(connection, body, dataEntryConnectionTypeDescriptors, parameters);
			WriteCustomFieldSection(connection, body, parameters);
			WriteAdditionalInfoSection(connection, body);
			WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
		}

		/// <summary>
		/// A failed conversion is logged, and an empty string is returned, so the caller still
		/// emits a data URI but with no image data, and the export continues.
		/// </summary>
		private static string GetImageToBase64(Image image)
		{
			try
			{
				return ImageUtils.ImageToBase64(image, System.Drawing.Imaging.ImageFormat.Png);
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return string.Empty;
			}
		}

		/// <summary>
		/// The large image from ImageManager is converted with ToPixbuf and then cast to the Image
		/// type this file uses.
		/// </summary>
		private static Image GetLargeImage(Connection connection)
		{
			return (Image)ImageManager.GetLargeImage(connection).ToPixbuf();
		}

		/// <summary>
		/// The wrapper div is always written, even when all four rows are skipped because their
		/// values are empty.
		/// </summary>
		private static void WriteAdditionalInfoSection(Connection connection, StringBuilder body)
		{
			WriteItemContentStart("AdditionalInfo", body);
			WriteRowDate("CreationDate", UIResources.lblCreationDate, connection.CreationDateTime, body, true);
			WriteRow("CreatedBy", UIResources.lblCreatedBy, connection.CreatedBy, body);
			WriteRowDate("ModifiedOn", UIResources.lblModifiedOn, connection.UpdateDateTime, body, true);
			WriteRow("ModifiedBy", UIResources.lblModifiedBy, connection.UpdatedBy, body);
			WriteItemContentEnd(body);
		}

		/// <summary>
		/// URL mode writes a link row. RTF mode is converted to plain text first. Any other mode
		/// uses the plain description. Blank results are skipped by the row writers.
		/// </summary>
		private static void WriteConnectionDescription(Connection connection, StringBuilder body)
		{
			if (connection.DescriptionMode == DescriptionMode.Url)
			{
				HtmlExportManager.WriteRowHref("Description", UIResources.lblDescription, connection.DescriptionUrlFormatted, body);
			}
			else
			{
				HtmlExportManager.WriteRowDescription("Description", UIResources.lblDescription,
					connection.DescriptionMode == DescriptionMode.Rtf ? RtfHelper.ToText(connection.DescriptionRtf) : connection.Description, body);
			}
		}

		/// <summary>
		/// Only enabled keywords are exported. All() is true for an empty list, so an entry without
		/// keywords also returns here before any row is built.
		/// </summary>
		private static void WriteConnectionKeywords(Connection connection, StringBuilder body)
		{
			SortableBindingList<Keyword> keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray());
			if (keywords.All(keyword => keyword.Enabled == false))
			{
				return;
			}
			HtmlExportManager.WriteRowTags("Tags", UIResources.lblTags, keywords.Where(c => c.Enabled).Select(c => c.Value), body);
		}

		/// <summary>
		/// No row is written when no connector matches the type and subtype. The connector's own
		/// ExportToHtml produces the section markup, and the descriptor is recorded once in the
		/// shared list.
		/// </summary>
		private static void WriteConnectionSection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, HtmlExportParameters parameters)
		{
			ConnectionConnectorDescriptor descriptor = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);

			if (descriptor == null)
			{
				return;
			}

			if (!connectionTypeDescriptors.Contains(descriptor))
			{
				connectionTypeDescriptors.Add(descriptor);
			}

			body.AppendLine(descriptor.ExportToHtml(connection, parameters));
		}

		/// <summary>
		/// Merges the five fixed custom fields and the custom field entities into one name/value
		/// table. Titles and visible values are encoded, and hidden values go through
		/// GetProtectedBlock, so they follow the export password rules.
		/// </summary>
		private static void WriteCustomFieldSection(Connection connection, StringBuilder body, HtmlExportParameters parameters)
		{
			ConnectionMetaInformation metaInformation = connection.MetaInformation;

			// The section is skipped only when all five fixed values are blank and there are no
			// entities. Either source alone is enough to produce the table.
			if (new string[] { metaInformation.CustomField1Value, metaInformation .CustomField2Value, metaInformation .CustomField3Value, metaInformation .CustomField4Value, metaInformation .CustomField5Value }.All(string.IsNullOrWhiteSpace))
			{
				if (metaInformation.CustomFieldEntities == null || !metaInformation.CustomFieldEntities.Any())
				{
					return;
				}
			}
			List<CustomFieldEntity> listCustomField = new List<CustomFieldEntity>();

			WriteItemContentStart("CustomFieldEntities", body);

			// A missing title falls back to the numbered localized default. Fields 1–3 are typed
			// GenericText and 4–5 MemoryText.
			if (!string.IsNullOrEmpty(metaInformation.CustomField1Value))
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField1Title) ? UIResources.lblCustomFieldTitle1 : metaInformation.CustomField1Title;
				fieldEntity.CustomFieldHidden = metaInformation.CustomField1Hidden;
				fieldEntity.CustomFieldValue = metaInformation.CustomField1Value;
				fieldEntity.CustomFieldType = CustomFieldType.GenericText;
				listCustomField.Add(fieldEntity);
			}

			if (!string.IsNullOrEmpty(metaInformation.CustomField2Value))
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField2Title) ? UIResources.lblCustomFieldTitle2 : metaInformation.CustomField2Title;
				fieldEntity.CustomFieldHidden = metaInformation.CustomField2Hidden;
				fieldEntity.CustomFieldValue = metaInformation.CustomField2Value;
				fieldEntity.CustomFieldType = CustomFieldType.GenericText;
				listCustomField.Add(fieldEntity);
			}

			if (!string.IsNullOrEmpty(metaInformation.CustomField3Value))
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField3Title) ? UIResources.lblCustomFieldTitle3 : metaInformation.CustomField3Title;
				fieldEntity.CustomFieldHidden = metaInformation.CustomField3Hidden;
				fieldEntity.CustomFieldValue = metaInformation.CustomField3Value;
				fieldEntity.CustomFieldType = CustomFieldType.GenericText;
				listCustomField.Add(fieldEntity);
			}

			if (!string.IsNullOrEmpty(metaInformation.CustomField4Value))
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField4Title) ? UIResources.lblCustomFieldTitle4 : metaInformation.CustomField4Title;
				fieldEntity.CustomFieldHidden = metaInformation.CustomField4Hidden;
				fieldEntity.CustomFieldValue = metaInformation.CustomField4Value;
				fieldEntity.CustomFieldType = CustomFieldType.MemoryText;
				listCustomField.Add(fieldEntity);
			}

			if (!string.IsNullOrEmpty(metaInformation.CustomField5Value))
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = string.IsNullOrEmpty(metaInformation.CustomField5Title) ? UIResources.lblCustomFieldTitle5 : metaInformation.CustomField5Title;
				fieldEntity.CustomFieldHidden = metaInformation.CustomField5Hidden;
				fieldEntity.CustomFieldValue = metaInformation.CustomField5Value;
				fieldEntity.CustomFieldType = CustomFieldType.MemoryText;
				listCustomField.Add(fieldEntity);
			}

			// The null check sits in the loop condition, so a null array simply yields no
			// iterations.
			for (int i = 0; metaInformation.CustomFieldEntities != null && i < metaInformation.CustomFieldEntities.Length; i++)
			{
				CustomFieldEntity fieldEntity = new CustomFieldEntity();
				fieldEntity.CustomFieldTitle = metaInformation.CustomFieldEntities[i].CustomFieldTitle;
				fieldEntity.CustomFieldValue = metaInformation.CustomFieldEntities[i].CustomFieldValue;
				fieldEntity.CustomFieldType = metaInformation.CustomFieldEntities[i].CustomFieldType;
				fieldEntity.CustomFieldHidden = metaInformation.CustomFieldEntities[i].CustomFieldHidden;
				if (string.IsNullOrEmpty(fieldEntity.CustomFieldTitle))
				{
					// Untitled entities are numbered after the five fixed fields: index 0 becomes
					// field 6, index 1 field 7, and so on.
					fieldEntity.CustomFieldTitle = string.Format(UIResources.lblCustomFieldTitleX, i + 6);
				}
				listCustomField.Add(fieldEntity);
			}

			body.Append(GetRowTable(new string[]{UIResources.lblName, UIResources.lblValue},
				listCustomField.Select(x =>new string[] {HtmlUtils.HtmlEncode(x.CustomFieldTitle),  x.CustomFieldHidden ? GetProtectedBlock(x.CustomFieldValue, parameters) : HtmlUtils.HtmlEncode(x.CustomFieldValue)}).ToArray()));
			
			WriteItemContentEnd(body);
		}

		/// <summary>
		/// Writes one block per connection type listed on the data entry. A type without a matching
		/// descriptor is logged and skipped, and the remaining types are still written.
		/// </summary>
		private static void WriteDataEntrySection(Connection connection, StringBuilder body, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
		{
			connection.DataEntry.ConnectionTypes.ForEach(delegate(DataEntryConnectionTypeInfo connectionType)
			{
				DataEntryConnectionTypeDescriptor descriptor = DataEntryConnectionTypeManager.Find(connectionType.DataEntryConnectionType, connectionType.SubConnectionType);
				if (descriptor == null)
				{
					LogManager.LogInfo($"No type descriptor for {connectionType.DataEntryConnectionType}-{connectionType.SubConnectionType}");
					return;
				}
				if (!dataEntryConnectionTypeDescriptors.Contains(descriptor))
				{
					dataEntryConnectionTypeDescriptors.Add(descriptor);
				}
				body.AppendLine(descriptor.ExportToHtml(connection, parameters));
			});
		}

		/// <summary>
		/// Sends each entry to its generator. Unknown types fall through to the connection
		/// generator. The body tags are written around the loop, so an empty list still yields an
		/// empty body element.
		/// </summary>
		private static void WriteEntries(IEnumerable<Connection> connections, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptor, StringBuilder body, HtmlExportParameters parameters)
		{
			body.AppendLine("<body>");
			connections.ForEach(delegate(Connection c)
			{
				switch (c.ConnectionType)
				{
					case ConnectionType.Connection:
						GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
						break;
					case ConnectionType.DataEntry:
						GenerateHtmlDataEntry(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
						break;
					case ConnectionType.Contact:
						GenerateHtmlContact(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
						break;
					case ConnectionType.Credential:
						GenerateHtmlCredential(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
						break;
					default:
						GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
						break;
				}
			});
			body.AppendLine("</body>");
		}

		/// <summary>
		/// Rows go into a temporary builder first, so the General wrapper is emitted only when at
		/// least one row was written. The folder row is skipped when the main group equals the
		/// entry name, and the vault row appears only for entries from an external repository.
		/// </summary>
		private static void WriteGeneralSectionConnection(Connection connection, StringBuilder body)
		{
			StringBuilder general = new StringBuilder();

			if (connection.GroupMain != connection.Name)
			{
				WriteRow("Group", UIResources.lblFolder, connection.GroupMain, general, true);
			}

			if (connection.IsExternalRepository)
			{
				WriteRow("Repository", UIResources.lblVault, RepositoryManager.GetRepositoryName(connection.RepositoryID.ToGuid()), general, true);
			}

			WriteConnectionDescription(connection, general);

			WriteRowDate("Expiration", UIResources.lblExpiration, connection.MetaInformation.Expiration, general);

			WriteConnectionKeywords(connection, general);

			if (string.IsNullOrEmpty(general.ToString()))
			{
				return;
			}

			WriteItemContentStart("General", body);
			body.Append(general);
			WriteItemContentEnd(body);
		}

		/// <summary>
		/// Same pattern as the connection version, but with only folder, description and tags.
		/// </summary>
		private static void WriteGeneralSectionContact(Connection connection, StringBuilder body)
		{
			StringBuilder general = new StringBuilder();

			if (connection.GroupMain != connection.Name)
			{
				WriteRow("Group", UIResources.lblFolder, connection.GroupMain, general, true);
			}

			WriteConnectionDescription(connection, general);

			WriteConnectionKeywords(connection, general);

			if (string.IsNullOrEmpty(general.ToString()))
			{
				return;
			}

			WriteItemContentStart("General", body);
			body.Append(general);
			WriteItemContentEnd(body);
		}

		/// <summary>
		/// Data-entry general section: besides the common rows it adds a website link, an
		/// associated host link and an employee row, all skipped when blank.
		/// </summary>
		private static void WriteGeneralSectionDataEntry(Connection connection, StringBuilder body)
		{
			StringBuilder general = new StringBuilder();

			if (connection.GroupMain != connection.Name)
			{
				WriteRow("Folders", UIResources.lblFolder, connection.GroupMain, general, true);
			}

			WriteConnectionDescription(connection, general);

			// Chooses the first non-empty of DownloadUrl, Url and UrlMain, in that order. If all
			// are empty, the result is null and WriteRowHref skips the row.
			string descriptionUrl = new[] { connection.DataEntry.DownloadUrl, connection.DataEntry.Url, connection.DataEntry.UrlMain }.FirstOrDefault(x => !string.IsNullOrEmpty(x));
			HtmlExportManager.WriteRowHref("DescriptionUrl", UIResources.lblWebsite, descriptionUrl, general);

			WriteRowDate("Expiration", UIResources.lblExpiration, connection.MetaInformation.Expiration, general);

			WriteConnectionKeywords(connection, general);

			HtmlExportManager.WriteRowHref("MachineName", UIResources.lblAssociatedHost, connection.DataEntry.Host, general);

			WriteRow("Employee", UIResources.lblAssociatedEmployee, connection.DataEntry.Employee, general, true);

			if (string.IsNullOrEmpty(general.ToString()))
			{
				return;
			}

			WriteItemContentStart("General", body);
			body.Append(general);
			WriteItemContentEnd(body);
		}

		/// <summary>
		/// Writes each direct child with level-1 variable resolution. Children get a title, a
		/// general section and a type section plus additional info, but no custom fields and no
		/// nested children. Credential children use the default branch.
		/// </summary>
		private static void WriteSubConnectionSection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters, bool isAddhoc)
		{
			foreach (Connection c in connection.Children)
			{
				Connection connectionToWrite = VariableManager.ApplyVariables(false, isAddhoc, c, 1);
				WriteTitleSection(connectionToWrite, body, parameters);
				switch (c.ConnectionType)
				{
					case ConnectionType.Connection:
						WriteGeneralSectionConnection(connectionToWrite, body);
						WriteConnectionSection(connectionToWrite, body, connectionTypeDescriptors, parameters);
						break;
					case ConnectionType.DataEntry:
						WriteGeneralSectionDataEntry(connectionToWrite, body);
						WriteDataEntrySection(connectionToWrite, body, dataEntryConnectionTypeDescriptors, parameters);
						break;
					case ConnectionType.Contact:
						WriteGeneralSectionContact(connectionToWrite, body);
						WriteConnectionSection(connectionToWrite, body, connectionTypeDescriptors, parameters);
						break;
					default:
						WriteGeneralSectionConnection(connectionToWrite, body);
						WriteConnectionSection(connectionToWrite, body, connectionTypeDescriptors, parameters);
						break;
				}
				WriteAdditionalInfoSection(connectionToWrite, body);
			}
		}

		/// <summary>
		/// Shows the expiry of temporary access granted to the current user for this entry. The
		/// message is written only when a Connect or Execute request carries an expiration date.
		/// When both do, both lines appear, separated by a line break, and the Execute request's
		/// message and authorizer replace the Connect ones.
		/// </summary>
		private static void WriteTemporaryAccessWarningMessage(Connection connection, StringBuilder body)
		{
			var request = TemporaryAccessManager.GetActiveAccessRequests(connection.ID, SecurityManager.UserInfoID, ConnectionManager.IsReady && !OfflineManager.IsOffline);

			if (request.Length == 0)
			{
				return;
			}

			var access_msg = new StringBuilder();
			var approved = true;
			var user_message = string.Empty;
			var authorized = string.Empty;
			if (request.Any(r => r.RequestedAction == AccessRequestAction.Connect))
			{
				AccessRequestEntity open = request.FirstOrDefault(r => r.RequestedAction == AccessRequestAction.Connect);
				if (open != null)
				{
					if (open.AuthorizationExpirationDate != null)
					{
						access_msg.Append(string.Format(UIResources.lblYouHaveTheRightToUseThisEntryUntilX, open.AuthorizationExpirationDate.Value.ToLocalTime()));
						approved = false;
						user_message = open.AuthorizationMessage;
						authorized = open.AuthorizedLoggedUserName;
					}
				}
			}

			if (request.Any(r => r.RequestedAction == AccessRequestAction.Execute))
			{
				if (access_msg.Length > 0)
				{
					access_msg.Append("<br>");
				}

				AccessRequestEntity exec = request.FirstOrDefault(r => r.RequestedAction == AccessRequestAction.Execute);
				if (exec != null)
				{
					if (exec.AuthorizationExpirationDate != null)
					{
						access_msg.Append(string.Format(UIResources.lblYouHaveTheRightToExecuteThisEntryUntilX, exec.AuthorizationExpirationDate.Value.ToLocalTime()));
						approved = false;
						user_message = exec.AuthorizationMessage;
						authorized = exec.AuthorizedLoggedUserName;
					}
				}
			}

			if (!approved)
			{
				body.AppendLine(AppendTemporaryAccessWarningMessage(user_message, string.Format(UIResources.lblAuthorizedByX, authorized), access_msg.ToString(), "info"));
			}
		}

		/// <summary>
		/// Order matters for layout: the state warning and the temporary access notice come before
		/// the header block of the same entry.
		/// </summary>
		private static void WriteTitleSection(Connection connection, StringBuilder body, HtmlExportParameters parameters)
		{
			WriteWarningMessage(connection, body, parameters);

			if (TemporaryAccessManager.IsSupported)
			{
				WriteTemporaryAccessWarningMessage(connection, body);
			}
			// The header shows the expanded name, the type name as subtitle, and the image from
			// GetImageFromConnection.
			WriteTitleSection(connection.NameExpanded, ConnectionTypeManager.GetTypeName(connection), GetImageFromConnection(connection), body);
		}

		/// <summary>
		/// Shows only CheckedOut and Locked states, and only when ShowState is set. A null state
		/// list is treated as empty, so an entry without state information gets no message.
		/// </summary>
		private static void WriteWarningMessage(Connection connection, StringBuilder body, HtmlExportParameters parameters)
		{
			Daldevel.RemoteDesktopManager.Business.Results.ConnectionStateInformation info = (ConnectionStateManager.ConnectionStateInformations ?? new Daldevel.RemoteDesktopManager.Business.Results.ConnectionStateInformation[0]).FirstOrDefault(x => x.ConnectionID == connection.ID);
			if (!parameters.ShowState || info == null)
			{
				return;
			}

			switch (info.State)
			{
				case ConnectionStateType.CheckedOut:
					// Without checkout details nothing is written. A missing user id falls back to
					// the default value before the user name lookup.
					Daldevel.RemoteDesktopManager.Business.Results.ConnectionStateInformationDetail state = ConnectionManager.DataSource.State.GetCheckOut(connection.ID.ToString(), true);
					if (state == null)
					{
						return;
					}
					body.AppendLine(AppendWarningMessage(state.Comment, UserManager.GetUserNameByUserInfoID(state.UserID.GetValueOrDefault()), UIResources.lblCheckedOut ,"info"));
					break;
				case ConnectionStateType.Locked:
					body.AppendLine(AppendWarningMessage(string.Empty, string.Empty, UIResources.lblLockedEdit, "warn"));
					break;
			}
		}
	}
}
