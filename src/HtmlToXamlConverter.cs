/*
 * Turns an HTML file of editor markup into a flat list of edit items. Text boxes become TextModel
 * objects that carry a WPF XAML Section string, svgPanel divs become SvgGroupModel groups with
 * their own children, and svgelement divs and svg elements become SvgItemModel and SvgBoxModel
 * items. The markup is parsed into an XmlElement tree by HtmlParser, and XPath queries then pick
 * elements by their exact class value. Each element's inline style is split into a Hashtable by
 * GetElementProperties, and callers read position, size, rotation, skew, z-index, background and
 * opacity from that table. The measuring and font-checking methods only forward to CefOffScreen
 * and FontChecker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace MovieMaker.HtmlService
{
    using MovieMaker.HtmlService.Converter;
    using MovieMaker.HtmlService.MarkupConverter;
    using MovieMaker.Models.Model.EditDataModel;

    public class HtmlToXamlConverter : IHtmlToXamlConverter
    {
        #region Private Fields
        /// <summary>
        /// Every element created in GenerateXaml and AddBlock is put in this WPF presentation
        /// namespace, so the Section, Paragraph and Run names in the output resolve as
        /// flow-document types.
        /// </summary>
        readonly string _xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// One off-screen instance is created with the converter, and all three browser-related
        /// methods below forward to this same object.
        /// </summary>
        CefOffScreen _cefOffScreen = new CefOffScreen();


        #endregion

        public void SetChromiumWebBrowser()
        {
            _cefOffScreen.SetChromiumWebBrowser();
        }
        public Size CalcHtmlSize(string divHtml)
        {
            return _cefOffScreen.CalcHtmlSize(divHtml);
        }
        /// <summary>
        /// Returns the double and Size pair exactly as CefOffScreen produces it.
        /// </summary>
        public Tuple<double, Size> CalcStickerHtmlSize(string divHtml, Size stickerSize, double rotate)
        {
            return _cefOffScreen.CalcStickerHtmlSize(divHtml, stickerSize, rotate);
        }


        /// <summary>
        /// The out parameter receives whatever font name FontChecker reports for this character;
        /// AddTextRun uses the same check internally.
        /// </summary>
        public bool CanRenderText(string fontFamily, char c, out string font)
        {
            return FontChecker.CanRenderText(fontFamily, c, out font);
        }

        /// <summary>
        /// Reads the whole file, then converts it. ConverterTo returns a fully built List rather
        /// than a lazy sequence, so the reader can be disposed as soon as it returns. A file that
        /// is empty or holds only whitespace throws ArgumentNullException.
        /// </summary>
        public IEnumerable<EditItemBase> Converter(string htmlFile)
        {
            // Load the file
            using (StreamReader streamReader = new StreamReader(htmlFile))
            {
                string htmlContent = streamReader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(htmlContent))
                {
                    throw new ArgumentNullException("htmlContent is not null or Empty");
                }

                return ConverterTo(htmlContent);

            }


        }

        /// <summary>
        /// Item order in the result is fixed: every text box first, in document order, then every
        /// group, then top-level svgelement divs, then top-level svgelement svg elements. Callers
        /// that rely on list position get this order.
        /// </summary>
        private IEnumerable<EditItemBase> ConverterTo(string htmlStr)
        {
            List<EditItemBase> items = new List<EditItemBase>();

            // Parse the file
            XmlElement htmlRootElement = HtmlParser.ParseHtml(htmlStr, false);

            // The leading // searches the whole parsed document. The class test is an exact string
            // match, so a div whose class attribute is "textBox active" is not picked up.
            XmlNodeList divXmlLst = htmlRootElement.SelectNodes("//div[@class='textBox']");
            // TextNo numbers text boxes from 0 in the order the XPath query returns them, for
            // example 0, 1, 2 for three boxes.
            int textNo = 0;
            foreach (XmlElement divXml in divXmlLst)
            {
                TextModel textModel = new TextModel();
                textModel.TextNo = textNo;
                items.Add(textModel);

                // Convert the body
                string xaml = GenerateXaml(divXml, textModel);
                textModel.SectionContent = xaml;

                textNo++;
            }

            // group
            ConverterDivToGroup(htmlRootElement, ref items);

            // svg
            ConverterDivToGraphic(htmlRootElement, ref items, "svgelement");
            // The top-level graphic searches use the class "svgelement". Elements inside groups
            // carry "svgchildelement", so the root-wide ".//" searches here do not pick them up a
            // second time.
            ConverterSvgToGraphic(htmlRootElement, ref items, "svgelement");

            return items;
        }

        /// <summary>
        /// The leading // in this XPath starts from the document root, whatever element is passed
        /// in, so every svgPanel div in the document becomes a group. The style must contain width,
        /// height, left and top: a missing key yields a null from the Hashtable, and ToString then
        /// throws.
        /// </summary>
        private void ConverterDivToGroup(XmlElement parentElement, ref List<EditItemBase> items)
        {
            XmlNodeList xmlNodeList = parentElement.SelectNodes("//div[@class='svgPanel']");
            foreach (XmlElement div in xmlNodeList)
            {
                SvgGroupModel svgGroupModel = new SvgGroupModel();

                Hashtable divProperties;
                // Only the inline style attribute is read. Width and height attributes on the div
                // itself are ignored.
                GetElementProperties(div, out divProperties);

                double rotate = 0;
                if (divProperties.ContainsKey("rotate"))
                {
                    // "rotate" is not a CSS property name handled directly in
                    // GetElementProperties. It reaches the table only through one of the
                    // HtmlCssParser calls there. When absent, the rotation stays 0.
                    rotate = double.Parse(divProperties["rotate"].ToString());
                }

                svgGroupModel.ID = div.GetAttribute("id");
                svgGroupModel.Width = double.Parse(divProperties["width"].ToString());
                svgGroupModel.Height = double.Parse(divProperties["height"].ToString());
                // Any trailing '%' is trimmed before parsing, so a stored left value of "12.5%"
                // becomes 12.5. The model therefore holds a number with no unit.
                svgGroupModel.Left = double.Parse(divProperties["left"].ToString().TrimEnd('%'));
                svgGroupModel.Top = double.Parse(divProperties["top"].ToString().TrimEnd('%'));
                svgGroupModel.Rotate = rotate;

                int index = 0;
                if (divProperties.ContainsKey("z-index"))
                {
                    // Without a z-index the group gets index 0, the same as any item that sets
                    // none.
                    index = int.Parse(divProperties["z-index"].ToString());
                }
                svgGroupModel.Index = index;

                double skewX = 0;
                double skewY = 0;
                if (divProperties.ContainsKey("skewX"))
                {
                    skewX = double.Parse(divProperties["skewX"].ToString());
                }
                if (divProperties.ContainsKey("skewY"))
                {
                    skewY = double.Parse(divProperties["skewY"].ToString());
                }
                svgGroupModel.SkewX = skewX;
                svgGroupModel.SkewY = skewY;

                // Background and opacity are assigned only when present, so otherwise the model
                // keeps whatever default its own class gives.
                if (divProperties.ContainsKey("background"))
                {
                    svgGroupModel.Background = divProperties["background"].ToString();
                }

                if (divProperties.ContainsKey("opacity"))
                {
                    svgGroupModel.Opacity = double.Parse(divProperties["opacity"].ToString());
                }


                // Children are gathered into a separate list rather than the caller's list, so
                // they appear only inside the group's SvgItemList and never as top-level items.
                List<EditItemBase> svgItemList = new List<EditItemBase>();
                ConverterDivToGraphic(div, ref svgItemList, "svgchildelement");
                ConverterSvgToGraphic(div, ref svgItemList, "svgchildelement");
                svgGroupModel.SvgItemList.AddRange(svgItemList);

                items.Add(svgGroupModel);
            }

        }

        /// <summary>
        /// Builds one SvgItemModel per matching div, reading the same style keys and defaults as a
        /// group: width, height, left and top are required, while rotate, skew, z-index, background
        /// and opacity are optional.
        /// </summary>
        private void ConverterDivToGraphic(XmlElement parentElement, ref List<EditItemBase> items, string className = "svgelement")
        {
            // The XPath starts with ".//", so the search runs only under the element passed in.
            // Each group therefore collects only its own child-class elements.
            XmlNodeList xmlNodeList = parentElement.SelectNodes($".//div[@class='{className}']");
            foreach (XmlElement div in xmlNodeList)
            {
                SvgItemModel item = new SvgItemModel();

                Hashtable divProperties;
                GetElementProperties(div, out divProperties);

                double rotate = 0;
                if (divProperties.ContainsKey("rotate"))
                {
                    rotate = double.Parse(divProperties["rotate"].ToString());
                }

                item.ID = div.GetAttribute("id");
                item.Width = double.Parse(divProperties["width"].ToString());
                item.Height = double.Parse(divProperties["height"].ToString());
                item.Left = double.Parse(divProperties["left"].ToString().TrimEnd('%'));
                item.Top = double.Parse(divProperties["top"].ToString().TrimEnd('%'));
                item.Rotate = rotate;

                int index = 0;
                if (divProperties.ContainsKey("z-index"))
                {
                    index = int.Parse(divProperties["z-index"].ToString());
                }
                item.Index = index;

                double skewX = 0;
                double skewY = 0;
                if (divProperties.ContainsKey("skewX"))
                {
                    skewX = double.Parse(divProperties["skewX"].ToString());
                }
                if (divProperties.ContainsKey("skewY"))
                {
                    skewY = double.Parse(divProperties["skewY"].ToString());
                }
                item.SkewX = skewX;
                item.SkewY = skewY;

                if (divProperties.ContainsKey("background"))
                {
                    item.Background = divProperties["background"].ToString();
                }

                if (divProperties.ContainsKey("opacity"))
                {
                    item.Opacity = double.Parse(divProperties["opacity"].ToString());
                }


                items.Add(item);
            }
        }

        /// <summary>
        /// Builds one SvgBoxModel per matching svg element. CreateSvgViewbox supplies both the
        /// shapes and the svg's style table, with any parsed viewBox entries already added.
        /// Position and size still come from the style, not from the svg's width and height
        /// attributes.
        /// </summary>
        private void ConverterSvgToGraphic(XmlElement parentElement, ref List<EditItemBase> items, string className = "svgelement")
        {
            XmlNodeList xmlNodeList = parentElement.SelectNodes($".//svg[@class='{className}']");
            foreach (XmlElement svgXmlElement in xmlNodeList)
            {
                // create viewbox
                Hashtable divProperties;
                SvgBoxModel item = CreateSvgViewbox(svgXmlElement, out divProperties);

                // 计算错位
                double margin_Left = 0;
                double margin_Top = 0;
                double margin_Right = 0;
                double margin_Bottom = 0;

                // Each of the four viewBox entries falls back to 0 when the table lacks it, so an
                // svg without a usable viewBox gets zero margins on all sides.
                if (divProperties.ContainsKey("viewBox-left"))
                {
                    margin_Left = double.Parse(divProperties["viewBox-left"].ToString());
                }
                if (divProperties.ContainsKey("viewBox-top"))
                {
                    margin_Top = double.Parse(divProperties["viewBox-top"].ToString());
                }
                if (divProperties.ContainsKey("viewBox-right"))
                {
                    margin_Right = double.Parse(divProperties["viewBox-right"].ToString());
                }
                if (divProperties.ContainsKey("viewBox-bottom"))
                {
                    margin_Bottom = double.Parse(divProperties["viewBox-bottom"].ToString());
                }

                item.Margin_Left = margin_Left;
                item.Margin_Top = margin_Top;
                item.Margin_Right = margin_Right;
                item.Margin_Bottom = margin_Bottom;

                double rotate = 0;
                if (divProperties.ContainsKey("rotate"))
                {
                    rotate = double.Parse(divProperties["rotate"].ToString());
                }

                // As with the div items, width, height, left and top must appear in the svg's
                // inline style, or the Parse call fails.
                item.ID = svgXmlElement.GetAttribute("id");
                item.Width = double.Parse(divProperties["width"].ToString());
                item.Height = double.Parse(divProperties["height"].ToString());
                item.Left = double.Parse(divProperties["left"].ToString().TrimEnd('%'));
                item.Top = double.Parse(divProperties["top"].ToString().TrimEnd('%'));
                item.Rotate = rotate;

                int index = 0;
                if (divProperties.ContainsKey("z-index"))
                {
                    index = int.Parse(divProperties["z-index"].ToString());
                }
                item.Index = index;

                double skewX = 0;
                double skewY = 0;
                if (divProperties.ContainsKey("skewX"))
                {
                    skewX = double.Parse(divProperties["skewX"].ToString());
                }
                if (divProperties.ContainsKey("skewY"))
                {
                    skewY = double.Parse(divProperties["skewY"].ToString());
                }
                item.SkewX = skewX;
                item.SkewY = skewY;

                if (divProperties.ContainsKey("background"))
                {
                    item.Background = divProperties["background"].ToString();
                }

                items.Add(item);

            }
        }

        /// <summary>
        /// Returns the element's style table through the out parameter, where the caller reads
        /// its position. An svg with no shapes still gives an empty box, so its place and
        /// background stay.
        /// </summary>
        private SvgBoxModel CreateSvgViewbox(XmlElement xmlElement, out Hashtable svgProperties)
        {
            // The box starts with an empty shape list. An svg with no descendant elements returns
            // it unchanged.
            SvgBoxModel svgBoxModel = new SvgBoxModel();



            // The out table is filled from the svg's own style first; viewBox parsing then adds to
            // that same table, which is what the caller reads.
            GetElementProperties(xmlElement, out svgProperties);

            // GetAttribute compares names without regard to case, so the viewBox attribute is
            // found even if the parser lowered its name.
            string attributeValue = GetAttribute(xmlElement, "viewBox");
            if (!string.IsNullOrEmpty(attributeValue))
            {
                HtmlCssParser.ParseCssViewBoxProperty("viewBox", attributeValue, svgProperties);
            }

            // Every descendant element is taken, not only direct children, so shapes nested in
            // groups inside the svg come out flat.
            XmlNodeList xmlNodeList = xmlElement.GetElementsByTagName("*");
            if (xmlNodeList != null && xmlNodeList.Count > 0)
            {
                foreach (XmlElement htmlElement in xmlNodeList)
                {
                    // 获取SVG属性
                    Hashtable localProperties = GetSvgProperties(htmlElement);


                    // Each shape starts with stroke width 0 and empty stroke and fill strings, and
                    // keeps those values when its style does not set them.
                    double strokeWidth = 0;
                    string stroke = string.Empty;
                    string fill = string.Empty;
                    if (localProperties.ContainsKey("stroke-width"))
                    {
                        strokeWidth = double.Parse(localProperties["stroke-width"].ToString());
                    }
                    if (localProperties.ContainsKey("stroke"))
                    {
                        stroke = localProperties["stroke"].ToString();
                    }
                    if (localProperties.ContainsKey("fill"))
                    {
                        fill = localProperties["fill"].ToString();
                    }

                    SvgItemBase svgBase = null;
                    // The match on the tag name is exact and case-sensitive. "rect" and every
                    // other tag, such as g or line, land in the default branch and become a
                    // rectangle. Geometry the element lacks reads as 0, so a g element with no
                    // attributes gives a 0 by 0 rectangle at 0,0.
                    switch (htmlElement.Name)
                    {
                        case "path":
                            // A path with no "d" leaves svgBase null, and it is skipped below.
                            if (localProperties.ContainsKey("d"))
                            {
                                svgBase = new SvgPathModel { Data = localProperties["d"].ToString() };
                            }
                            break;
                        // A circle missing cx, cy or r gets 0 for that value rather than being
                        // skipped.
                        case "circle":
                            {
                                // 计算Circle的坐标点
                                svgBase = new SvgCircleModel
                                {
                                    X = GetSize(localProperties, "cx"),
                                    Y = GetSize(localProperties, "cy"),
                                    Radius = GetSize(localProperties, "r")
                                };
                            }
                            break;
                        case "rect":
                        default:
                            {
                                // 计算rect的坐标点
                                svgBase = new SvgRectModel
                                {
                                    X = GetSize(localProperties, "x"),
                                    Y = GetSize(localProperties, "y"),
                                    Width = GetSize(localProperties, "width"),
                                    Height = GetSize(localProperties, "height")
                                };
                            }
                            break;
                    }
                    // Only the path branch can leave svgBase null; the circle and default branches
                    // always build a model.
                    if (svgBase == null)
                    {
                        continue;
                    }
                    svgBase.Stroke = stroke;
                    svgBase.Fill = fill;
                    svgBase.StrokeWidth = strokeWidth;
                    svgBoxModel.SvgItemList.Add(svgBase);

                }
            }

            return svgBoxModel;
        }

        /// <summary>
        /// Returns 0 when the key is absent. A present value goes through double.Parse, so a stored
        /// value that is not a plain number throws FormatException.
        /// </summary>
        private double GetSize(Hashtable localProperties, string key)
        {
            double res = 0;
            if (localProperties.ContainsKey(key))
            {
                res = double.Parse(localProperties[key].ToString());
            }

            return res;
        }

        /// <summary>
        /// Merges a shape's style entries with its geometry attributes into one table. Style is
        /// parsed first, then cx, cy, r, d, x, y, width and height are read from attributes into
        /// the same table. Attributes the element lacks are skipped by SvgProperties.
        /// </summary>
        private Hashtable GetSvgProperties(XmlElement htmlElement)
        {
            // 获取全局属性
            GetElementProperties(htmlElement, out Hashtable localProperties);
            if (null == localProperties) localProperties = new Hashtable();

            // 属性值
            string cx = GetAttribute(htmlElement, "cx");
            SvgProperties("cx", cx, ref localProperties);
            string cy = GetAttribute(htmlElement, "cy");
            SvgProperties("cy", cy, ref localProperties);
            string r = GetAttribute(htmlElement, "r");
            SvgProperties("r", r, ref localProperties);

            string d = GetAttribute(htmlElement, "d");
            SvgProperties("d", d, ref localProperties);

            string x = GetAttribute(htmlElement, "x");
            SvgProperties("x", x, ref localProperties);
            string y = GetAttribute(htmlElement, "y");
            SvgProperties("y", y, ref localProperties);
            string width = GetAttribute(htmlElement, "width");
            SvgProperties("width", width, ref localProperties);
            string height = GetAttribute(htmlElement, "height");
            SvgProperties("height", height, ref localProperties);


            return localProperties;
        }

        /// <summary>
        /// Null or empty attribute values add nothing. Numeric geometry goes through the same size
        /// parser used for CSS lengths, starting at character index 0. The path data "d" is stored
        /// raw, and Hashtable.Add would throw if "d" were already present, which
        /// GetElementProperties never stores.
        /// </summary>
        private void SvgProperties(string attribute, string attributeValue, ref Hashtable localProperties)
        {
            if (string.IsNullOrEmpty(attributeValue))
            {
                return;
            }

            // Parse property values
            int k = 0;  // attribute char index
            switch (attribute)
            {
                case "cx":
                case "cy":
                case "width":
                case "height":
                case "r":
                case "x":
                case "y":
                    HtmlCssParser.ParseCssSize(attributeValue, ref k, localProperties, attribute, true);
                    break;

                case "d":
                    localProperties.Add(attribute, attributeValue);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a Section holding the text box's flow content and copies the box's layout onto
        /// the model. Width, height, left, top and rotate must all be in the outer div's style;
        /// unlike the graphic items, rotate has no default here. The box must have a direct child
        /// div whose class contains "text", or the null element makes GetAttribute throw.
        /// </summary>
        private string GenerateXaml(XmlElement xmlElement, TextModel textModel)
        {
            XmlDocument xamlDocument = new XmlDocument();
            XmlElement rootElement = xamlDocument.CreateElement(null, "Section", _xamlNamespace);
            // xml:space="preserve" keeps the spaces inside text runs when the XAML is read back.
            rootElement.SetAttribute("xml:space", "preserve");

            // Analyze source attributes
            Hashtable headingProperties;
            GetElementProperties(xmlElement, out headingProperties);

            if (headingProperties.ContainsKey("z-index"))
            {
                // Without a z-index the model keeps its existing Index value.
                textModel.Index = int.Parse(headingProperties["z-index"].ToString());
            }

            textModel.ID = xmlElement.GetAttribute("id");
            textModel.Width = double.Parse(headingProperties["width"].ToString());
            textModel.Height = double.Parse(headingProperties["height"].ToString());
            textModel.Left = double.Parse(headingProperties["left"].ToString().TrimEnd('%'));
            textModel.Top = double.Parse(headingProperties["top"].ToString().TrimEnd('%'));
            textModel.Rotate = double.Parse(headingProperties["rotate"].ToString());

            // 获取textInner 属性
            XmlElement textInnerElement = (XmlElement)xmlElement.SelectSingleNode("div[contains(@class,'text')]");
            // headingProperties is replaced here by the inner div's table. Everything below,
            // including the initial style, reads the inner div, not the outer box.
            GetElementProperties(textInnerElement, out headingProperties);
            string scale = string.Empty;
            if (headingProperties.ContainsKey("scale"))
            {
                scale = headingProperties["scale"].ToString();
            }

            // 某些 属性
            if (headingProperties.ContainsKey("line-height"))
            {
                // Line height and font size come only from the inner div. A font size such as
                // "24px" has "px" removed and becomes 24.
                textModel.LineHeight = double.Parse(headingProperties["line-height"].ToString());
            }
            if (headingProperties.ContainsKey("font-size"))
            {
                textModel.FontSize = double.Parse(headingProperties["font-size"].ToString().Replace("px", ""));
            }

            if (headingProperties.ContainsKey("font-family"))
            {
                textModel.FontFamily = headingProperties["font-family"].ToString();
            }

            // Scale is expected as "x,y". For example, "1.5,2" sets ScaleX to 1.5 and ScaleY to 2.
            // No scale entry splits into one element, so both scales keep their defaults.
            string[] scaleInfos = scale.Trim().Split(',');
            if (scaleInfos != null && scaleInfos.Length == 2)
            {
                textModel.ScaleX = double.Parse(scaleInfos[0]);
                textModel.ScaleY = double.Parse(scaleInfos[1]);
            }

            // Applies the inner div's fonts, colors and alignment to the Section root. It also
            // returns "left:…; top:…; " built from the inner div's left and top values.
            string initialStyle = ApplyLocalProperties(rootElement, headingProperties, true);
            textModel.InitialStyle = initialStyle;

            //递归添加Block块
            AddBlock(rootElement, textInnerElement);

            // The root is attached only after the whole tree under it has been built; OuterXml
            // then serialises the Section with its namespace.
            xamlDocument.AppendChild(rootElement);
            return xamlDocument.OuterXml;

        }

        /// <summary>
        /// Walks the source children of xmlNode and appends converted XAML under parentXamlElement,
        /// recursing into div and span elements. It returns the largest span font size found
        /// anywhere beneath xmlNode, or 0 if no span sets one. Callers use that value to size
        /// paragraphs.
        /// </summary>
        private double AddBlock(XmlElement parentXamlElement, XmlNode xmlNode)
        {
            double maxFontSize = 0;

            Hashtable localProperties = new Hashtable();
            foreach (XmlNode sourceChildNode in xmlNode.ChildNodes)
            {

                // Text directly under a div or span becomes character data of the current XAML
                // element itself, not a separate Run.
                if (sourceChildNode is XmlText)
                {
                    AddTextRun(parentXamlElement, sourceChildNode.Value);
                    continue;
                }

                // Comments and any other non-text, non-element nodes are dropped. XmlWhitespace
                // nodes are not XmlText, so they are dropped here as well.
                if (!(sourceChildNode is XmlElement))
                {
                    continue;
                }
                XmlElement xamlElement = null;
                // div maps to Paragraph and span maps to Run. br produces no element, so line
                // breaks are dropped. Any other tag is skipped together with all of its content,
                // including its text.
                switch (sourceChildNode.Name)
                {
                    case "div":
                        xamlElement = parentXamlElement.OwnerDocument.CreateElement(null, "Paragraph", _xamlNamespace);
                        break;
                    case "span":
                        xamlElement = parentXamlElement.OwnerDocument.CreateElement(null, "Run", _xamlNamespace);
                        break;
                    case "br":
                        break;
                    default:
                        continue;
                }


                if (xamlElement != null)
                {

                    // The parent's XAML attributes are read back as CSS-style names. Only
                    // font-family is used from them, and that value may be one AddTextRun wrote
                    // after checking the text.
                    Dictionary<string, string> inheritedProperties = new Dictionary<string, string>();
                    XamlToHtmlByDocument.GetFormattingProperties(parentXamlElement.Attributes, inheritedProperties);

                    // Analyze local properties
                    GetElementProperties((XmlElement)sourceChildNode, out localProperties);

                    // Check for font attribute in element properties which is not inherited
                    if (
                        !localProperties.ContainsKey("font-family")
                        && inheritedProperties.ContainsKey("font-family")
                        )
                    {
                        // A span or div with no font-family of its own takes its parent's. For
                        // example, a span inside a Run whose FontFamily is Arial also gets Arial.
                        localProperties["font-family"] = inheritedProperties["font-family"];
                    }

                    // Apply element properties
                    ApplyLocalProperties(xamlElement, localProperties);

                    // The largest span size found under this child alone.
                    double max = 0;
                    // A span's own font-size raises maxFontSize for the caller, but not the local
                    // max used for Paragraph sizing. Only sizes from deeper spans reach max
                    // through the recursive call.
                    if (sourceChildNode.Name == "span")
                    {
                        if (localProperties.ContainsKey("font-size"))
                        {
                            double fontSize =
                                double.Parse(localProperties["font-size"].ToString().Replace("px", ""));
                            if (fontSize > maxFontSize)
                            {
                                maxFontSize = fontSize;
                            }
                        }

                        // 冲突: font没有孩子节点,纯粹用于设置字段属性
                        if (!sourceChildNode.HasChildNodes || string.IsNullOrWhiteSpace(sourceChildNode.InnerText))
                        {
                            // An empty or whitespace-only span gets a single space, so the styled
                            // Run still carries text and its formatting is not lost.
                            AddTextRun(xamlElement, " ");
                        }
                        else
                        {
                            max = AddBlock(xamlElement, sourceChildNode);
                            if (max > maxFontSize)
                            {
                                maxFontSize = max;
                            }
                        }
                    }
                    else
                    {
                        max = AddBlock(xamlElement, sourceChildNode);
                        if (max > maxFontSize)
                        {
                            maxFontSize = max;
                        }
                    }

                    // Only a Paragraph takes on the largest font size found among its descendant
                    // spans, not its earlier siblings', so its line height follows its biggest text.
                    // A zero maximum means no span set a size, and the paragraph's own FontSize is
                    // left alone.
                    if (xamlElement.Name == "Paragraph" && max > 0)
                    {
                        // This overwrites any FontSize the div's own style set. For example, a div
                        // containing spans of 12px and 20px gets FontSize 20, because the
                        // recursive call returns 20.
                        xamlElement.SetAttribute("FontSize", max.ToString());
                    }



                    // The element is appended after its subtree and attributes are complete, in
                    // the same order as the source children.
                    parentXamlElement.AppendChild(xamlElement);
                }
            }

            return maxFontSize;
        }

        /// <summary>
        /// Cleans a text node and appends it to xamlElement. Control characters such as tab, CR and
        /// LF are removed, non-breaking spaces become plain spaces, and the element's FontFamily is
        /// then set from a font check on the first remaining character.
        /// </summary>
        private void AddTextRun(XmlElement xamlElement, string textData)
        {
            for (int i = 0; i < textData.Length; i++)
            {
                if (char.IsControl(textData[i]))
                {
                    // i is decremented after the removal so the character that slides into
                    // position i is checked too. For example, "a\r\nb" becomes "ab".
                    textData = textData.Remove(i--, 1);
                }
            }
            textData = textData.Replace('\xA0', ' ');
            if (textData.Length > 0)
            {
                // This is null when the element has no FontFamily yet; the null is passed to the
                // checker unchanged.
                string currentFont = xamlElement.Attributes["FontFamily"]?.Value;

                FontChecker.CanRenderText(currentFont, textData[0], out string font);

                xamlElement.AppendChild(xamlElement.OwnerDocument.CreateTextNode(textData));
                // The checked font replaces the element's FontFamily. Later children that inherit
                // font-family then see this value.
                xamlElement.SetAttribute("FontFamily", font);
            }

        }
        #region Private Methods
        /// <summary>
        /// Decomposed css inline style property
        /// </summary>
        /// <param name="htmlElement"></param>
        /// <param name="localProperties">Hashtable</param>
        /// <returns></returns>
        private Hashtable GetElementProperties(XmlElement htmlElement, out Hashtable localProperties)
        {
            // A new table is always created, so the out value is never null. An element without a
            // style attribute yields an empty table.
            localProperties = new Hashtable();

            string styleAttribute = GetAttribute(htmlElement, "style");
            if (styleAttribute != null)
            {
                // Declarations are split on ';' and then on ':'. Only pairs with exactly two parts
                // are used, so a value that itself contains a colon, such as "url(a:b)", is
                // dropped. Names are trimmed and lower-cased, and values are trimmed and unquoted.
                string[] styleValues = styleAttribute.Split(';');
                for (int i = 0; i < styleValues.Length; i++)
                {
                    string[] styleElements = styleValues[i].Split(':');
                    if (styleElements.Length == 2)
                    {
                        string styleName = styleElements[0].Trim().ToLower();
                        string styleValue = HtmlCssParser.UnQuote(styleElements[1].Trim());
                        // Parse values
                        int k = 0;  // attribute char index
                        // Each recognised property goes to its HtmlCssParser routine with k
                        // starting at 0, and unknown names are ignored. Keys such as rotate,
                        // skewX, skewY and scale are not matched here by name; they enter the
                        // table only through the parser calls below.
                        switch (styleName)
                        {

                            case "font":
                                HtmlCssParser.ParseCssFont(styleValue, localProperties);
                                break;
                            case "font-family":
                                HtmlCssParser.ParseCssFontFamily(styleValue, ref k, localProperties);
                                break;
                            case "font-size":
                                // font size
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, "font-size", true);
                                break;
                            case "font-style":
                                HtmlCssParser.ParseCssFontStyle(styleValue, ref k, localProperties);
                                break;
                            case "font-weight":
                                HtmlCssParser.ParseCssFontWeight(styleValue, ref k, localProperties);
                                break;
                            case "font-variant":
                                HtmlCssParser.ParseCssFontVariant(styleValue, ref k, localProperties);
                                break;
                            case "line-height":
                                // line-height
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, "line-height", true);
                                break;

                            case "color":
                                // color or named color - from highest byte it is: FF, R, G, B
                                HtmlCssParser.ParseCssColor(styleValue, ref k, localProperties, "color");
                                break;
                            case "text-decoration":
                                HtmlCssParser.ParseCssTextDecoration(styleValue, ref k, localProperties);
                                break;
                            case "text-transform":
                                HtmlCssParser.ParseCssTextTransform(styleValue, ref k, localProperties);
                                break;

                            //Background properties
                            case "background-color":
                                HtmlCssParser.ParseCssColor(styleValue, ref k, localProperties, "background-color");
                                break;
                            case "background":
                                HtmlCssParser.ParseCssBackground(styleValue, ref k, localProperties);
                                break;

                            // Text formatting
                            case "text-align":
                                HtmlCssParser.ParseCssTextAlign(styleValue, ref k, localProperties);
                                break;
                            case "vertical-align":
                                HtmlCssParser.ParseCssVerticalAlign(styleValue, ref k, localProperties);
                                break;
                            case "text-indent":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, "text-indent", false);
                                break;

                            // Size properties
                            case "width":
                            case "height":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;

                            // Margin properties
                            case "margin":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref k, localProperties, styleName);
                                break;
                            case "margin-left":
                            case "margin-top":
                            case "margin-right":
                            case "margin-bottom":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;

                            // Padding properties
                            case "padding":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref k, localProperties, styleName);
                                break;
                            case "padding-top":
                            case "padding-left":
                            case "padding-bottom":
                            case "padding-right":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;

                            // Border properties
                            case "border":
                                HtmlCssParser.ParseCssBorder(styleValue, ref k, localProperties);
                                break;
                            case "border-style":
                            case "border-width":
                            case "border-color":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref k, localProperties, styleName);
                                break;

                            // float property
                            case "float":
                                HtmlCssParser.ParseCssFloat(styleValue, ref k, localProperties);
                                break;

                            // clear property
                            case "clear":
                                HtmlCssParser.ParseCssClear(styleValue, ref k, localProperties);
                                break;

                            case "transform":
                            case "-webkit-transform":
                                HtmlCssParser.ParseWebkitTransform(styleValue, ref k, localProperties, styleName, true);
                                break;

                            case "left":
                            case "top":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;
                            case "z-index":
                                HtmlCssParser.ParseIndex(styleValue, localProperties, styleName);
                                break;
                            case "stroke":
                                HtmlCssParser.ParseCssColor(styleValue, ref k, localProperties, styleName);
                                break;
                            case "fill":
                                if (styleValue == "none")
                                {
                                    // "none" is stored as a colour whose alpha byte is 00, which
                                    // is fully transparent in #AARRGGBB notation, so the shape
                                    // still gets a fill value.
                                    localProperties[styleName] = "#00FFFFFF";
                                }
                                else
                                {
                                    HtmlCssParser.ParseCssColor(styleValue, ref k, localProperties, styleName);
                                }
                                break;
                            case "stroke-width":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;
                            case "opacity":
                                HtmlCssParser.ParseCssSize(styleValue, ref k, localProperties, styleName, true);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return localProperties;
        }

        /// <summary>
        /// Copies the table's font, colour and alignment entries onto xamlElement as XAML
        /// attributes, and ignores every other key. With isInitialStyle set, left and top are
        /// gathered into the returned string, such as "left:10%; top:20%; ". Hashtable enumeration
        /// order is unspecified, so the two parts can come in either order. Otherwise it returns an
        /// empty string.
        /// </summary>
        private string ApplyLocalProperties(XmlElement xamlElement, Hashtable localProperties, bool isInitialStyle = false)
        {
            IDictionaryEnumerator propertyEnumerator = localProperties.GetEnumerator();
            string initialStyle = string.Empty;
            while (propertyEnumerator.MoveNext())
            {

                switch ((string)propertyEnumerator.Key)
                {
                    // Character  attributes
                    case "font-family":
                        xamlElement.SetAttribute("FontFamily", (string)propertyEnumerator.Value);
                        break;
                    case "font-style":
                        xamlElement.SetAttribute("FontStyle", (string)propertyEnumerator.Value);
                        break;
                    case "font-weight":
                        xamlElement.SetAttribute("FontWeight", (string)propertyEnumerator.Value);
                        break;
                    case "font-size":
                        xamlElement.SetAttribute("FontSize", (string)propertyEnumerator.Value);
                        break;
                    case "color":
                        // Colours are checked through SetPropertyValue before use, so a value WPF
                        // cannot convert is dropped instead of being written into the XAML.
                        SetPropertyValue(xamlElement, TextElement.ForegroundProperty, (string)propertyEnumerator.Value);
                        break;
                    case "background-color":
                        SetPropertyValue(xamlElement, TextElement.BackgroundProperty, (string)propertyEnumerator.Value);
                        break;

                    // Paragraph attributes
                    case "text-align":
                        xamlElement.SetAttribute("TextAlignment", (string)propertyEnumerator.Value);
                        break;
                    case "left":
                        if (isInitialStyle)
                        {
                            initialStyle += string.Format("left:{0}; ", propertyEnumerator.Value);
                        }
                        break;
                    case "top":
                        if (isInitialStyle)
                        {
                            initialStyle += string.Format("top:{0}; ", propertyEnumerator.Value);
                        }
                        break;
                    case "margin-bottom":
                        break;

                    default:
                        break;
                }
            }

            return initialStyle;
        }

        /// <summary>
        /// Uses the type converter for the property's type, a Brush for Foreground and Background,
        /// to test the string in invariant culture. The original string is written under the
        /// property's name, such as "Foreground", only when conversion succeeds with a non-null
        /// result. Any conversion exception is swallowed and no attribute is set.
        /// </summary>
        private void SetPropertyValue(XmlElement xamlElement, DependencyProperty property, string stringValue)
        {
            TypeConverter propertyTypeConverter = TypeDescriptor.GetConverter(property.PropertyType);
            try
            {
                if (propertyTypeConverter.ConvertFromInvariantString(stringValue) != null)
                {
                    xamlElement.SetAttribute(property.Name, stringValue);
                }
            }
            catch (Exception)
            {
                // Not a valid formatting property value.  Ignore it.
                return;
            }
        }

        /// <summary>
        /// Finds an attribute by name without regard to case and returns the first match's value,
        /// or null when none matches. The element itself must not be null, since its Attributes
        /// collection is read directly.
        /// </summary>
        public static string GetAttribute(XmlElement element, string attributeName)
        {
            attributeName = attributeName.ToLower();
            for (int i = 0; i < element.Attributes.Count; i++)
            {
                if (element.Attributes[i].Name.ToLower() == attributeName)
                {
                    return element.Attributes[i].Value;
                }
            }
            return null;
        }
        #endregion
    }
}
