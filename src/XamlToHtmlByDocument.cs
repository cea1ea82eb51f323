/*
 * Rewrites a saved HTML page so that its text boxes and SVG shapes match a set of edit items, and
 * writes it out twice: once at scale 1 and once at scale 2.4 for full screen. Each item is matched
 * to an element by its ID, and new CSS values are merged into that element's existing style
 * attribute. Text items also have their XAML section content rebuilt as nested divs and
 * one-character spans. Two dictionaries are reused throughout: one holds the element's current
 * style and one holds the new values. Each helper clears one of them before filling it, so the
 * order of calls decides which values end up in each written style.
 */
using MovieMaker.HtmlService.MarkupConverter;
using MovieMaker.Models.Model.EditDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MovieMaker.HtmlService
{
    /// <summary>
    /// Implements IXamlToHtmlConverter by editing the parsed document in place, without building
    /// new markup from a template.
    /// </summary>
    public class XamlToHtmlByDocument : IXamlToHtmlConverter
    {

        /// <summary>
        /// 生成html文件及全屏html文件
        /// </summary>
        /// <param name="htmlFile"></param>
        /// <param name="fullScreenFile"></param>
        /// <param name="fontItems"></param>
        public void SaveHtml(string htmlFile, string fullScreenFile, IEnumerable<EditItemBase> fontItems)
        {
            // An empty or null target path stops the work before any file is read; the full-screen
            // path gets no such check.
            if (string.IsNullOrEmpty(htmlFile))
            {
                throw new InvalidOperationException("Converter To smallhtml");
            }
            var htmlDocument = LoadEditDocument(htmlFile);
            // Scale 1 keeps the model's pixel sizes unchanged, so a Width of 100 is written as
            // "100px".
            string htmlContent = ConverterTo(htmlDocument, fontItems, 1);
            if (string.IsNullOrWhiteSpace(htmlContent))
            {
                throw new ArgumentNullException("htmlContent is not null or Empty");
            }
            SaveHtml(htmlFile, htmlContent);

            // The second pass runs on the same document that the first pass already changed. It
            // reads the first pass's styles back as the existing inline style and replaces their
            // values, so a Width of 100 becomes "240px". It also rebuilds the text spans, because
            // the text element is emptied again.
            string fullScreenHtmlContent = ConverterTo(htmlDocument, fontItems, 2.4);
            SaveHtml(fullScreenFile, fullScreenHtmlContent);
        }

        private void SaveHtml(string htmlFile, string htmlContent)
        {
            // FileMode.Create truncates an existing file, so a shorter second write leaves no
            // leftover bytes.
            using (FileStream textFileStream = new FileStream(htmlFile, FileMode.Create))
            {
                using (StreamWriter textWriter = new StreamWriter(textFileStream))
                {
                    textWriter.Write(htmlContent);
                }
            }
        }

        /// <summary>
        /// Walks the edit items and updates the element matched to each one, then tidies the script
        /// tagged moban and serializes the result with a doctype line. The type checks run in
        /// order, so an item that matches none of the three model types is ignored.
        /// </summary>
        private string ConverterTo(XmlElement htmlDocument, IEnumerable<EditItemBase> fontItems, double scale)
        {
            Dictionary<string, string> writtenStyleProperty = new Dictionary<string, string>();
            Dictionary<string, string> inlineStyleProperty = new Dictionary<string, string>();
            foreach (var fItem in fontItems)
            {
                if (fItem is TextModel)
                {
                    TextModel fontCanvasItem = (TextModel)fItem;
                    // Text items are looked up only among div elements, while SVG items further
                    // down match any element with that id.
                    var containerElement = htmlDocument.SelectSingleNode("//div[@id='" + fontCanvasItem.ID + "']") as XmlElement;
                    // An item whose element is not in the page is skipped, and the later items are
                    // still processed.
                    if (containerElement == null)
                    {
                        continue;
                    }
                    // inlineStyleProperty holds the element's current style attribute and
                    // writtenStyleProperty holds the new values. When the attribute already has
                    // properties, only those keys are written back, with new values replacing old
                    // ones. When it is empty, all new values are written.
                    GetHtmlElementStyleProperty(containerElement, inlineStyleProperty);
                    // These dictionaries are shared across all items, and the helper methods
                    // leave the previous item's values in writtenStyleProperty, so it is emptied
                    // before the new values are added.
                    writtenStyleProperty.Clear();
                    writtenStyleProperty.Add("width", string.Format("{0}px", fontCanvasItem.Width * scale));//scalable
                    writtenStyleProperty.Add("height", string.Format("{0}px", fontCanvasItem.Height * scale));
                    // Only rotation goes into the container's transform; the scale is applied to
                    // the inner text element in WriteSectionElementContent.
                    writtenStyleProperty.Add("-webkit-transform", string.Format("rotate({0}deg)", fontCanvasItem.Rotate));
                    writtenStyleProperty.Add("top", string.Format("{0}%", fontCanvasItem.Top));
                    writtenStyleProperty.Add("left", string.Format("{0}%", fontCanvasItem.Left));

                    // Only keys already present in the container's style are written back, as
                    // GenerateStyleProperty describes.
                    containerElement.SetAttribute("style", GenerateStyleProperty(inlineStyleProperty, writtenStyleProperty));//style

                    // The centre coordinates go into data attributes, not into CSS, so they are
                    // not affected by the scale.
                    containerElement.SetAttribute("data-center-x", fontCanvasItem.X.ToString());
                    containerElement.SetAttribute("data-center-y", fontCanvasItem.Y.ToString());
                    // Sticker items carry their bubble geometry as attributes. For other items
                    // these attributes are removed, so an element that used to hold a sticker
                    // keeps none of the stale values.
                    if (fontCanvasItem.IsStickerModel)
                    {
                        containerElement.SetAttribute("bubble_original_size", fontCanvasItem.BubbleText.BubbleOriginalSize);
                        containerElement.SetAttribute("bubble_content_rec", fontCanvasItem.BubbleText.BubbleContentRec);
                        containerElement.SetAttribute("scale_x", fontCanvasItem.BubbleText.ScaleX);
                        containerElement.SetAttribute("scale_y", fontCanvasItem.BubbleText.ScaleY);
                        containerElement.SetAttribute("transform_x", fontCanvasItem.BubbleText.TransformX);
                        containerElement.SetAttribute("transform_y", fontCanvasItem.BubbleText.TransformY);
                        containerElement.SetAttribute("alignment", fontCanvasItem.BubbleText.Alignment);
                    }
                    else
                    {
                        containerElement.RemoveAttribute("bubble_original_size");
                        containerElement.RemoveAttribute("bubble_content_rec");
                        containerElement.RemoveAttribute("scale_x");
                        containerElement.RemoveAttribute("scale_y");
                        containerElement.RemoveAttribute("transform_x");
                        containerElement.RemoveAttribute("transform_y");
                        containerElement.RemoveAttribute("alignment");
                    }


                    WriteSectionElementContent(fontCanvasItem, containerElement, scale, inlineStyleProperty, writtenStyleProperty);//content
                }
                else if (fItem is SvgItemModel)
                {
                    // SVG items are written with a fresh dictionary of new values, but the shared
                    // inline dictionary is still overwritten with this element's style.
                    SvgItemModel svgItem = (SvgItemModel)fItem;
                    var containerElement = htmlDocument.SelectSingleNode("//*[@id='" + svgItem.ID + "']") as XmlElement;
                    if (containerElement == null)
                    {
                        continue;
                    }
                    Dictionary<string, string> styleProperty = new Dictionary<string, string>();
                    GetHtmlElementStyleProperty(containerElement, inlineStyleProperty);
                    // Width and Height are fractions of the parent here, so 0.5 becomes "50%", and
                    // the scale argument plays no part.
                    styleProperty.Add("width", string.Format("{0}%", svgItem.Width * 100d));
                    styleProperty.Add("height", string.Format("{0}%", svgItem.Height * 100d));
                    styleProperty.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", svgItem.Rotate, svgItem.SkewX, svgItem.SkewY));
                    // The transform is added to the existing style when missing, so the merge
                    // writes it. If the element had no style at all, the transform is the only
                    // property written.
                    if (!inlineStyleProperty.ContainsKey("-webkit-transform"))
                    {
                        inlineStyleProperty.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", svgItem.Rotate, svgItem.SkewX, svgItem.SkewY));
                    }

                    styleProperty.Add("top", string.Format("{0}%", svgItem.Top));
                    styleProperty.Add("left", string.Format("{0}%", svgItem.Left));

                    WriteSvgElementContent(containerElement, inlineStyleProperty, styleProperty);
                }
                else if (fItem is SvgGroupModel)
                {
                    // Group items follow exactly the same steps as single SVG items.
                    SvgGroupModel svgItem = (SvgGroupModel)fItem;
                    var containerElement = htmlDocument.SelectSingleNode("//*[@id='" + svgItem.ID + "']") as XmlElement;
                    if (containerElement == null)
                    {
                        continue;
                    }
                    Dictionary<string, string> styleProperty = new Dictionary<string, string>();
                    GetHtmlElementStyleProperty(containerElement, inlineStyleProperty);
                    styleProperty.Add("width", string.Format("{0}%", svgItem.Width * 100d));
                    styleProperty.Add("height", string.Format("{0}%", svgItem.Height * 100d));
                    styleProperty.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", svgItem.Rotate, svgItem.SkewX, svgItem.SkewY));
                    if (!inlineStyleProperty.ContainsKey("-webkit-transform"))
                    {
                        inlineStyleProperty.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", svgItem.Rotate, svgItem.SkewX, svgItem.SkewY));
                    }
                    styleProperty.Add("top", string.Format("{0}%", svgItem.Top));
                    styleProperty.Add("left", string.Format("{0}%", svgItem.Left));

                    WriteSvgElementContent(containerElement, inlineStyleProperty, styleProperty);
                }
            }


            var textConfiguration = htmlDocument.SelectSingleNode("//script[@id='moban']");
            if (textConfiguration != null)
            {
                // Line breaks are added after each closing brace only when the script has none
                // yet. The second pass over the same document therefore does not add them again.
                if (!textConfiguration.InnerText.Contains(Environment.NewLine))
                    textConfiguration.InnerText = textConfiguration.InnerText.Replace("}", "}" + Environment.NewLine);
            }

            // The serialized markup has no doctype, so one is put in front of it.
            return htmlDocument.InnerXml.Insert(0, "<!DOCTYPE html>" + Environment.NewLine);
        }


        /// <summary>
        /// SVG elements only get their style attribute updated, and their content is left as it is.
        /// </summary>
        private void WriteSvgElementContent(XmlElement containerElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            containerElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
        }

        /// <summary>
        /// Parses the item's XAML section, merges its formatting and the item's scale into the
        /// inner div whose class contains "text", then rebuilds that div's content from the
        /// section's paragraphs.
        /// </summary>
        private void WriteSectionElementContent(TextModel fontCanvasItem, XmlElement containerElement, double scale, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            XmlDocument sectionDocument = new XmlDocument();
            sectionDocument.LoadXml(fontCanvasItem.SectionContent);
            // The first child of the parsed section is taken as the section element whose
            // attributes and paragraphs are read.
            var sectionNode = sectionDocument.FirstChild as XmlElement;
            var textElement = containerElement.SelectSingleNode("div[contains(@class,'text')]") as XmlElement;

            GetHtmlElementStyleProperty(textElement, inlineStyles);
            // The section's attributes become the new values, replacing whatever the caller left
            // in the dictionary.
            GetFormattingProperties(sectionNode.Attributes, writtenStyles);

            double lineHeight = fontCanvasItem.LineHeight;
            // A line height of exactly 1 becomes "normal", and other values are written as plain
            // numbers, so 1.5 becomes "1.5".
            writtenStyles.Add("line-height", lineHeight == 1f ? "normal" : lineHeight.ToString());
            // The key is added when missing so the merge emits it, and the new value then replaces
            // "normal".
            if (!inlineStyles.ContainsKey("line-height"))
            {
                inlineStyles.Add("line-height", "normal");
            }
            // The text is scaled by the item's own scale times the pass scale, so ScaleX 0.5 at
            // scale 2.4 gives scale(1.2, …).
            writtenStyles.Add("-webkit-transform", string.Format("scale({0}, {1})", fontCanvasItem.ScaleX * scale, fontCanvasItem.ScaleY * scale));
            // The merge only emits keys of the existing style, so the key is added when missing.
            if (!inlineStyles.ContainsKey("-webkit-transform"))
            {
                inlineStyles.Add("-webkit-transform", writtenStyles["-webkit-transform"]);
            }
            // These inline entries have no new counterpart, because the formatting keys never
            // include width, height, word-break or white-space, so the merge writes them exactly
            // as set here.
            if (fontCanvasItem.IsStickerModel)
            {
                inlineStyles.Remove("font-family");
                writtenStyles.Remove("font-family");
                // Sticker text gets a fixed box rounded to four decimals, so 123.456789 becomes
                // "123.4568px", and it wraps inside that box.
                inlineStyles["width"] = string.Format("{0}px", Math.Round(fontCanvasItem.NoScaleHtmlWidth, 4));
                inlineStyles["height"] = string.Format("{0}px", Math.Round(fontCanvasItem.NoScaleHtmlHeight, 4));
                inlineStyles["word-break"] = "break-word";
                inlineStyles["white-space"] = "pre-wrap";
            }
            else
            {
                inlineStyles["white-space"] = "pre";//如果有连续多个\n的空段落，让前一个\n成非breaks 
                // Non-sticker text loses the box and wrap settings, so it sizes itself to its
                // content.
                inlineStyles.Remove("word-break");
                inlineStyles.Remove("width");
                inlineStyles.Remove("height");
            }
            

            textElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
            // Setting IsEmpty to true removes the div's existing children, so each pass rebuilds
            // the paragraphs instead of adding them after the old ones.
            if (sectionNode.HasChildNodes)
            {
                textElement.IsEmpty = true;
                WriteParagraphElementContent(sectionNode, textElement, inlineStyles, writtenStyles, fontCanvasItem.IsStickerModel);
            }
        }



        /// <summary>
        /// Adds one div per Paragraph child of the section. Each div is styled only with its own
        /// paragraph's formatting, because the inline dictionary is cleared and so the merge writes
        /// every new key.
        /// </summary>
        private void WriteParagraphElementContent(XmlElement sectionNode, XmlElement textDivElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles, bool isStickerModel)
        {
            inlineStyles.Clear();
            foreach (XmlElement pendingParagraphNode in sectionNode.ChildNodes)
            {
                // Name is compared with its prefix included, and children with any other name
                // produce no div.
                if (pendingParagraphNode.Name == "Paragraph")
                {
                    var textPElement = textDivElement.OwnerDocument.CreateElement("div");
                    textDivElement.AppendChild(textPElement);
                    GetFormattingProperties(pendingParagraphNode.Attributes, writtenStyles);
                    if (writtenStyles.Count > 0)
                    {
                        // Font family is dropped at paragraph level. If it was the only attribute,
                        // the style becomes a single space.
                        inlineStyles.Remove("font-family");
                        writtenStyles.Remove("font-family");
                        textPElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
                    }
                    if (pendingParagraphNode.HasChildNodes)
                    {
                        WriteSpanElementContent(pendingParagraphNode, textPElement, inlineStyles, writtenStyles, isStickerModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the spans for one paragraph's runs to the paragraph div, with each run's formatting
        /// written in full because the inline dictionary is empty.
        /// </summary>
        private void WriteSpanElementContent(XmlElement paragraphNode, XmlElement textElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles, bool isStickerModel)
        {
            inlineStyles.Clear();
            // The runs stand in the XAML namespace, so they are found by their local name.
            var runNodes = paragraphNode.SelectNodes("*[local-name()='Run']");
            // A paragraph holding one empty run becomes a span with a line break, so an empty line
            // still takes up a line in the HTML.
            if (runNodes.Count == 1 && runNodes[0].InnerText.Length == 0)
            {
                XmlElement span = textElement.OwnerDocument.CreateElement("span");
                XmlElement br = textElement.OwnerDocument.CreateElement("br");
                span.AppendChild(br);
                textElement.AppendChild(span);
                return;
            }
            foreach (XmlElement pendingSpanNode in runNodes)
            {
                var spanElement = textElement.OwnerDocument.CreateElement("span");
                GetFormattingProperties(pendingSpanNode.Attributes, writtenStyles);
                // Backgrounds from ParseXamlARGB look like "rgba(255,0,0,0.5)", and alpha 0 yields
                // a value ending in ",0)".
                string bg = "background-color";
                if (writtenStyles.ContainsKey(bg))
                {
                    string margin = "margin";
                    // A fully transparent background (alpha 0 or the named colour) needs no margin
                    // compensation, so any margin present is removed.
                    if (writtenStyles[bg].Equals("transparent", StringComparison.OrdinalIgnoreCase) || writtenStyles[bg].EndsWith(",0)"))
                    {
                        if (writtenStyles.ContainsKey(margin))
                        {
                            writtenStyles.Remove(margin);
                        }
                    }
                    else if (!writtenStyles.ContainsKey(margin) && !isStickerModel)//stickermodel may be width or height is NAN or infinity
                    {
                        writtenStyles.Add(margin, "0 0 0 -1px");
                    }
                }
                // A run with no formatting attributes gets a span without a style attribute.
                if (writtenStyles.Count > 0)
                {
                    spanElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
                }

                // The text is split into one span per character, all sharing this run's style.
                WriteString(pendingSpanNode.InnerText, textElement, spanElement);
            }

        }

        /// 为了兼容每一个span标签都有font属性，这种情况极少，可以说不存在，导致很多span标签包含一个字符
        private void WriteString(string content, XmlElement textElement, XmlElement spanElement)
        {
            // The first character reuses the given span and later ones use deep clones of it, so
            // "ab" yields two styled spans holding "a" and "b". Empty content appends nothing, and
            // the span is dropped.
            for (int i = 0; i < content.Length; i++)
            {
                XmlNode newSpanElement;
                if (i == 0)
                {
                    newSpanElement = spanElement;
                }
                else newSpanElement = spanElement.Clone();
                newSpanElement.InnerText = content[i].ToString();
                textElement.AppendChild(newSpanElement);
            }
        }



        /// <summary>
        /// Reads the whole file and passes it to HtmlParser.ParseHtml. An empty or whitespace-only
        /// file throws before parsing.
        /// </summary>
        private XmlElement LoadEditDocument(string editableFilePath)
        {
            using (StreamReader textReader = new StreamReader(editableFilePath))
            {
                var htmlContent = textReader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(htmlContent))
                {
                    throw new ArgumentNullException("htmlContent is not null or Empty");
                }
                return HtmlParser.ParseHtml(htmlContent, true);
            }
        }
        /// <summary>
        /// 读取元素的行内样式
        /// </summary>
        private void GetHtmlElementStyleProperty(XmlElement htmlElement, Dictionary<string, string> inlineStyle)
        {
            // The dictionary is always emptied first, so a missing element or a missing style
            // attribute leaves it empty and not holding the previous values.
            inlineStyle.Clear();
            if (htmlElement == null || !htmlElement.HasAttribute("style"))
            {
                return;
            }
            // The text is split on semicolons and then on colons. Only parts with exactly one
            // colon are kept, so a trailing empty part or a value such as a URL with its own colon
            // is skipped. A key repeated in the attribute makes Add throw.
            var attributeProperties = htmlElement.GetAttribute("style").Split(';');
            if (attributeProperties.Length > 0)
            {
                foreach (var attributeProperty in attributeProperties)
                {
                    var keyValue = attributeProperty.Split(':');
                    if (keyValue.Length == 2)
                    {
                        inlineStyle.Add(keyValue[0].Trim(), keyValue[1].Trim());
                    }
                }
            }
        }


        /// <summary>
        /// 读取section元素上需要我们业务逻辑处理的格式属性
        /// </summary>
        internal static void GetFormattingProperties(XmlAttributeCollection attributeCollection, Dictionary<string, string> writtenStyle)
        {
            // Clears the dictionary and maps the recognised XAML attributes to CSS; any other
            // attribute is ignored.
            writtenStyle.Clear();
            foreach (XmlAttribute formattingAttribute in attributeCollection)
            {
                switch (formattingAttribute.Name)
                {
                    case "Background":
                        writtenStyle.Add("background-color", ParseXamlARGB(formattingAttribute.Value));
                        break;
                    case "FontFamily":
                        writtenStyle.Add("font-family", "'" + formattingAttribute.Value + "'");
                        break;
                    case "FontStyle":
                        writtenStyle.Add("font-style", formattingAttribute.Value.ToLower());
                        break;
                    case "FontWeight":
                        writtenStyle.Add("font-weight", formattingAttribute.Value.ToLower());
                        break;
                    case "FontSize":
                        // XAML sizes are unitless, so "24" becomes "24px"; TextIndent is treated
                        // the same way.
                        writtenStyle.Add("font-size", formattingAttribute.Value + "px");
                        break;
                    case "Foreground":
                        writtenStyle.Add("color", ParseXamlARGB(formattingAttribute.Value));
                        break;
                    case "TextDecorations":
                        // Any TextDecorations value is written as an underline.
                        writtenStyle.Add("text-decoration", "underline"); //xaml中作为附加属性
                        break;
                    case "TextIndent":
                        writtenStyle.Add("text-indent", formattingAttribute.Value + "px");
                        break;
                    case "TextAlignment":
                        writtenStyle.Add("text-align", formattingAttribute.Value);
                        break;
                }
            }
        }


        /// <summary>
        /// Maps left, right and center to flex justify-content values; any other value adds
        /// nothing.
        /// </summary>
        private static void AddFlexTextAlignment(Dictionary<string, string> writtenStyle, string val)
        {
            switch (val)
            {
                case "left":
                    writtenStyle.Add("justify-content", "flex-start");
                    return;
                case "right":
                    writtenStyle.Add("justify-content", "flex-end");
                    return;
                case "center":
                    writtenStyle.Add("justify-content", "center");
                    return;
            }
        }

        /// <summary>
        ///  由两个行内属性集合，合并成一个用于写入的css字符串
        /// </summary>
        private string GenerateStyleProperty(Dictionary<string, string> inlineStyle, Dictionary<string, string> writtenStyle)
        {
            // When the existing style has keys, only those keys are emitted, each taking the new
            // value when there is one. For example, existing {width:10px, color:red} with new
            // {width:24px, top:5%} gives "width : 24px; color : red; ", and top is dropped. With
            // no existing keys, every new key is emitted. With neither, a single space is
            // returned.
            StringBuilder builder = new StringBuilder();
            #region 拼接格式属性
            if (inlineStyle.Count > 0)
            {
                foreach (var key in inlineStyle.Keys)
                {
                    if (writtenStyle != null && writtenStyle.ContainsKey(key))
                    {
                        builder.Append(key + " : " + writtenStyle[key] + "; ");
                    }
                    else
                    {
                        builder.Append(key + " : " + inlineStyle[key] + "; ");
                    }
                }
            }
            else if (inlineStyle.Count == 0 && writtenStyle.Count > 0)
            {
                foreach (var styleKey in writtenStyle.Keys)
                {
                    builder.Append(styleKey + " : " + writtenStyle[styleKey] + "; ");
                }
            }
            else
            {
                return " ";
            }
            #endregion
            return builder.ToString();
        }

        /// <summary>
        /// xaml中颜色值为AARRGGBB,html颜色值为RRGGBB/AARRGGBB
        /// </summary>
        /// <param name="color">xaml中的颜色值为AARRGGBB格式，html为RRGGBB</param>
        /// <returns></returns>
        internal static string ParseXamlColor(string color)
        {
            // "#FF112233" becomes "#112233", because Substring(3) drops the hash and the alpha
            // pair. A colour whose alpha is 00 becomes "transparent". Values without a hash are
            // returned unchanged.
            if (color.StartsWith("#"))
            {
                if (color.TrimStart('#').StartsWith("00"))
                {
                    color = "transparent";
                }
                else
                {
                    color = "#" + color.Substring(3);
                }
            }
            return color;
        }
        internal static string ParseXamlARGB(string color)
        {
            // Hex colours are parsed by the WPF ColorConverter. For example, "#80FF0000" has alpha
            // 128, and 128/255 rounded to two places is 0.5, giving "rgba(255,0,0,0.5)". Named
            // colours such as Transparent are returned as they are.
            if (color.StartsWith("#"))
            {
                var tempColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                color = string.Format(@"rgba({0},{1},{2},{3})", tempColor.R, tempColor.G, tempColor.B, Math.Round(tempColor.A / 255.0, 2));
            }
            return color;
        }
    }
}
