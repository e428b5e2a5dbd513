/*
 * Fills text templates with values read from objects. ProcessLayout first finds every <<Path>> or
 * <<Path.Format(spec)>> placeholder in a layout's content and subject using regular expressions.
 * The Process overloads then pass each target object to ReplaceVariables, which follows the dotted
 * path through TypeDescriptor properties and replaces each placeholder with the value it finds.
 * Process also decides what counts as a target: each element of a list, each element of an
 * enumerable that GetCorrectLayoutData produces, or a single object. It returns a dictionary from
 * each target to its filled EngineLayout. The Layout-based overloads parse the stored layout
 * through TextLayout first, and one of them records the layout type in a static field that all
 * callers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing;
using RalnoRa.Framework;
using System.ComponentModel;
using RalnoRa.Utils.Printing;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils.Engines
{
    /// <summary>
    /// Every Process overload ends in the overload that takes a PreProcessedEngineLayout, so that
    /// overload is where filling actually happens.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Takes as parameter a serializable object or a collection of objects and processes a layout.
        /// </summary>
        /// <typeparam name="T">The type of the object on which the processing will be done</typeparam>
        /// <param name="obj">The object on which the processing will be done</param>
        /// <param name="layout">The layout</param>
        /// <returns></returns>
        public static Dictionary<object, EngineLayout> Process<T>(T obj, Layout layout)
        {
            // With no injectable data, a <<Parameter...>> placeholder is not looked up as a
            // parameter and resolves against obj like any other path.
            return Process<T>(obj, layout, null);
        }

        /// <summary>
        /// The main function. 
        /// </summary>
        /// <typeparam name="T">The type of the object on which the processing will be done</typeparam>
        /// <param name="obj">The object or collection of objects on which the processing will be done</param>
        /// <param name="layout">The layout</param>
        /// <param name="injectableData">Optional injectable data to be replaced in the model</param>
        /// <returns></returns>
        public static Dictionary<object, EngineLayout> Process<T>(T obj, Layout layout, List<ReportPrintParameter> injectableData)
        {
            // The field is static, so it holds the type of the last layout given to this overload,
            // across all callers.
            _currentLayoutType = layout.LayoutType;
            Dictionary<object, EngineLayout> toReturn = new Dictionary<object, EngineLayout>();

            try
            {
                TextLayout txtLayout = new TextLayout();
                // TextLayout reads the stored layout and supplies the template text and subject,
                // while the layout's own LayoutType decides whether HTML tags are matched.
                txtLayout.FromStream(layout);
                string x = txtLayout.GetContentString();
                toReturn = Process<T>(obj, x, txtLayout.Subject, injectableData, layout.LayoutType);
            }
            catch (Exception ex)
            {
                // The name only labels the wrapping exception, and the original error is kept as
                // its inner exception.
                string layoutname = (layout != null ? layout.Name : "");
                throw new Exception("Error processing layout \"" + layoutname + "\"", ex);
            }
            return toReturn;
        }

        /// <summary>
        /// The main function
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object or collection of objects on which the processing will be done</param>
        /// <param name="text">The text representing the layout</param>
        /// <param name="subject">The subject representing the layout</param>
        /// <returns></returns>
        public static Dictionary<object, EngineLayout> Process<T>(T obj, string text, string subject, List<ReportPrintParameter> injectableData, LayoutTypes currentLayoutType = LayoutTypes.SMS)
        {
            // Preprocessing runs on every call here, so code that fills one template many times
            // can call a public ProcessLayout once and use the PreProcessedEngineLayout overload
            // directly.
            PreProcessedEngineLayout preProcessedLayout = ProcessLayout(text, subject, currentLayoutType);

            return Process<T>(obj, preProcessedLayout, injectableData);
        }

        /// <summary>An e-mail text and subject (HTML) filled from the object, no injectable data.</summary>
        public static Dictionary<object, EngineLayout> Process<T>(T obj, string text, string subject)
        {
            // Plain text with raw << >> tags also works here, because the HTML content pattern
            // accepts both the raw and the entity-encoded tags.
            return Process<T>(obj, text, subject, null, LayoutTypes.Html);
        }

        /// <summary>
        /// the main function
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Object, the object or collection of objects on which the processing will be done</param>
        /// <param name="processedLayout">Preprocessed Layout</param>
        /// <param name="injectableData">ReportPrintParameter Collection, the Generic Parameters used for replacing the model</param>
        /// <returns></returns>
        public static Dictionary<object, EngineLayout> Process<T>(T obj, PreProcessedEngineLayout processedLayout, List<ReportPrintParameter> injectableData)
        {
            // GetType runs before the try, so a null obj throws instead of returning an empty
            // dictionary.
            Type t = obj.GetType();
            Dictionary<object, EngineLayout> toReturn = new Dictionary<object, EngineLayout>();
            try
            {
                if (t.IsGenericType)
                {
                    // Lists and ObservableCollections, recognised by either the runtime type or
                    // the declared T, are expanded here into one filled layout per element.
                    if (t.GetGenericTypeDefinition() == typeof(List<>)
                        || t.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>)
                        || typeof(T).GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>))
                    {
                        foreach (object item in (System.Collections.IEnumerable)obj)
                        {
                            // Each result starts from the template's subject and content, and only
                            // the parts that contain placeholders are rewritten.
                            EngineLayout res = new EngineLayout(processedLayout.Subject, processedLayout.Content, processedLayout.HtmlContent);
                            if (processedLayout.ContentVars != null && processedLayout.ContentVars.Count > 0)
                            {
                                res.Content = ReplaceVariables(processedLayout.Content, processedLayout.ContentVars, item, processedLayout.HtmlContent, injectableData);
                            }

                            if (processedLayout.SubjectVars != null && processedLayout.SubjectVars.Count > 0)
                            {
                                // The subject is never treated as HTML, which matches the subject
                                // pattern, since that pattern only knows raw << >> tags.
                                res.Subject = ReplaceVariables(processedLayout.Subject, processedLayout.SubjectVars, item, false, injectableData);
                            }
                            // Elements become dictionary keys, so a null element or two equal
                            // elements make Add throw, and the catch below then turns the whole
                            // call into an empty dictionary.
                            toReturn.Add(item, res);
                        }
                        return toReturn;
                    }
                }
                // Other inputs are normalised first: a DataView becomes row objects, a direct
                // GenericReport subclass becomes one merged object, and other non-generic objects
                // pass through. Any other generic type gives null, which cannot be a key, so that
                // call returns an empty dictionary.
                object correctLayoutObj = GetCorrectLayoutData(obj);
                System.Collections.IEnumerable correctObjAsCollection = correctLayoutObj as System.Collections.IEnumerable;
                // Any enumerable result, including an array passed in directly, is filled per
                // element just like a list.
                if (correctObjAsCollection != null)
                {
                    foreach (object item in correctObjAsCollection)
                    {
                        EngineLayout res = new EngineLayout(processedLayout.Subject, processedLayout.Content, processedLayout.HtmlContent);
                        if (processedLayout.ContentVars != null && processedLayout.ContentVars.Count > 0)
                        {
                            res.Content = ReplaceVariables(processedLayout.Content, processedLayout.ContentVars, item, processedLayout.HtmlContent, injectableData);
                        }

                        if (processedLayout.SubjectVars != null && processedLayout.SubjectVars.Count > 0)
                        {
                            res.Subject = ReplaceVariables(processedLayout.Subject, processedLayout.SubjectVars, item, false, injectableData);
                        }
                        toReturn.Add(item, res);
                    }
                    return toReturn;
                }
                else
                {
                    // A single non-enumerable object produces exactly one entry.
                    EngineLayout res = new EngineLayout(processedLayout.Subject, processedLayout.Content, processedLayout.HtmlContent);
                    if (processedLayout.ContentVars != null && processedLayout.ContentVars.Count > 0)
                    {
                        res.Content = ReplaceVariables(processedLayout.Content, processedLayout.ContentVars, correctLayoutObj, processedLayout.HtmlContent, injectableData);
                    }

                    if (processedLayout.SubjectVars != null && processedLayout.SubjectVars.Count > 0)
                    {
                        res.Subject = ReplaceVariables(processedLayout.Subject, processedLayout.SubjectVars, correctLayoutObj, false, injectableData);
                    }
                    toReturn.Add(correctLayoutObj, res);
                }
            }
            catch (Exception)
            {
                // Every failure here, whether in conversion or in adding keys, is swallowed and
                // reported only as an empty dictionary, and any entries already built are dropped.
                return new Dictionary<object, EngineLayout>();
            }
            return toReturn;
        }

        #region "Preprocess"
        /// <summary>
        /// Preprocess the layout
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static PreProcessedEngineLayout ProcessLayout(Layout layout)
        {
            PreProcessedEngineLayout engineLayout = new PreProcessedEngineLayout();
            
            try
            {
                TextLayout parsedLayout = new TextLayout();
                parsedLayout.FromStream(layout);
                string content = parsedLayout.GetContentString();

                // The TextLayout overload takes the content and subject from this same parsed
                // object, and the layout's own type decides HTML matching.
                return ProcessLayout(parsedLayout, layout.LayoutType);
            }
            catch (Exception ex)
            {
                string layoutname = (layout != null ? layout.Name : "");
                throw new Exception("Error pre processing layout \"" + layoutname + "\"", ex);
            }

        }

        /// <summary>
        /// Preprocess the layout
        /// </summary>
        /// <param name="txtLayout"></param>
        /// <param name="layoutType"></param>
        /// <returns></returns>
        public static PreProcessedEngineLayout ProcessLayout(TextLayout txtLayout, LayoutTypes layoutType)
        {
            PreProcessedEngineLayout engineLayout = new PreProcessedEngineLayout();
            try
            {
                return ProcessLayout(txtLayout.GetContentString(), txtLayout.Subject, layoutType);
            }
	        catch (Exception ex)
	        {
                // Failures while reading or matching are rethrown with this message, and the
                // original error is kept as the inner exception.
                throw new Exception("Error pre processing text  layout", ex);
	        }
        }

        /// <summary>
        /// Pasrses the string and does an identification of what are the elements that need to be replaced
        /// </summary>
        /// <param name="text">The layout text</param>
        /// <returns>An PreprocessedLayed with
        /// <para>Content - the text layout</para>
        /// <para>Subject - the subject layout</para>
        /// <para>HtmlContent - specificies if the Content has to be encoded as html for being displayed in an Web context</para>
        /// <para>ContentVars - the collection of elements that need to be replaced in the content</para>
        /// <para>SubjectVars - the collection of elements that need to be replaced in the subject</para>
        /// </returns>
        internal static PreProcessedEngineLayout ProcessLayout(string text, string subject, LayoutTypes currentLayoutType)
        {
            PreProcessedEngineLayout toReturn = new PreProcessedEngineLayout();
            toReturn.Content = text;
            toReturn.Subject = subject;
            // Only HTML layouts look for the encoded "&lt;&lt;" form in the content.
            toReturn.HtmlContent = currentLayoutType == LayoutTypes.Html;
            
            // The regex tags for HTML are alternations, so placeholders in HTML content match
            // whether their angle brackets were entity-encoded or left raw.
            string leftTag = GetLeftTag(toReturn.HtmlContent, true);
            string rightTag = GetRightTag(toReturn.HtmlContent, true);
            // Because of IgnorePatternWhitespace, the spaces written in the tags and around the
            // format group are ignored, so a placeholder may contain no spaces outside its format
            // argument. <<Invoice.Total>> matches the first branch. <<Invoice.Total.Format(N2)>>
            // fails the first branch at the parenthesis and matches the second, whose argument
            // runs up to the first closing parenthesis.
            string pattern = string.Format("{0}[a-zA-Z0-9.`]*{1}|{0}[a-zA-Z0-9.`]* \\.Format\\( ([^)]+) \\){1}", leftTag, rightTag);

            // IgnoreCase lets .format( be matched in any casing, and the matches are kept in
            // document order for ReplaceVariables.
            toReturn.ContentVars = Regex.Matches(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

            // A null or empty subject leaves SubjectVars unassigned here, and Process treats a
            // null SubjectVars the same as having no placeholders.
            if (!string.IsNullOrEmpty(subject))
            {
                // The subject pattern always uses raw << >> tags and allows no backtick in names.
                // Its greedy .* lets a format argument run to the last ")>>" in the subject.
                pattern = string.Format("{0}[a-zA-Z0-9.]*{1}|{0}[a-zA-Z0-9.]* \\.Format\\(.*\\){1}", "<<", ">>");
                toReturn.SubjectVars = Regex.Matches(subject, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns the corresponding tag for the type of layout
        /// </summary>
        /// <param name="html"></param>
        /// <param name="forRegex"></param>
        /// <returns></returns>
        private static string GetLeftTag(bool html, bool forRegex)
        {
            // forRegex only matters for HTML. The regex form is an alternation whose inner spaces
            // rely on IgnorePatternWhitespace, while the plain form is the encoded tag that
            // ReplaceVariables removes as literal text.
            if (html)
            {
                if (forRegex)
                {
                    return "(&lt;&lt; | <<)";
                }
                else
                {
                    return "&lt;&lt;";
                }
            }
            else
            {
                // Non-HTML layouts use the raw tag for both matching and removal, since << has no
                // special meaning in a regex.
                return "<<";
            }
        }

        /// <summary>
        /// Returns the corresponding tag for the type of layout
        /// </summary>
        /// <param name="html"></param>
        /// <param name="forRegex"></param>
        /// <returns></returns>
        private static string GetRightTag(bool html, bool forRegex)
        {
            // Mirrors GetLeftTag for the closing tag and follows the same rules.
            if (html)
            {
                if (forRegex)
                {
                    return "(&gt;&gt; | >>)";
                }
                else
                {
                    return "&gt;&gt;";
                }
            }
            else
            {
                return ">>";
            }
        }
        #endregion

        #region "Private methods"
        /// <summary>
        /// The field is static and shared by every caller of the Layout-based Process overload, and
        /// it starts as SMS.
        /// </summary>
        private static LayoutTypes _currentLayoutType = LayoutTypes.SMS;

        /// <summary>
        /// Gets a collection of ilayoutable derived objects and deffers the correct objec tto be used for layout
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static object GetCorrectLayoutData(object obj, int index = 0)
        {
            // The result stays null for generic types other than List and ObservableCollection.
            object toReturn = null;
            Type objType = obj.GetType();

            // The test is an exact type comparison, so a class derived from DataView does not take
            // this branch.
            if (objType == typeof(DataView))
            {
                // The rows the view exposes are copied to a table and turned into objects by
                // Collections.ToList. objType is overwritten here, but no later branch reads it.
                toReturn = Collections.ToList((obj as DataView).ToTable(), out objType);
            }
            else if (objType.BaseType == typeof(GenericReport))
            {
                // Only types deriving directly from GenericReport get here. The report's header
                // properties and its details are merged into one generated object, so that
                // placeholders can reach both from a single root.
                GenericReport grpt = obj as GenericReport;
                string headerObjectTypeName;
                string detailsObjectTypeName;

                // Every case-sensitive "BE" is removed from the full name, and then the text after
                // the last dot is kept. For example, Ns.OrderHeadBE becomes Ns.OrderHead, and the
                // substring starts at index 3 with length 12 - 2 - 1 = 9, which gives OrderHead.
                headerObjectTypeName = grpt.Header.GetType().ToString().Replace("BE", "");
                headerObjectTypeName = headerObjectTypeName.Substring(headerObjectTypeName.LastIndexOf('.') + 1, Math.Abs(headerObjectTypeName.LastIndexOf('.') - headerObjectTypeName.Length) - 1);

                // The closing bracket is removed first, so a details type printed as
                // List`1[Ns.OrderLineBE] ends as OrderLine, the element type's short name, which
                // then names the details property.
                detailsObjectTypeName = grpt.Details.GetType().ToString().Replace("]", "").Replace("BE", "");
                detailsObjectTypeName = detailsObjectTypeName.Substring(detailsObjectTypeName.LastIndexOf('.') + 1, Math.Abs(detailsObjectTypeName.LastIndexOf('.') - detailsObjectTypeName.Length) - 1);

                // The generated type gets every header property with its type, plus one extra
                // property for the details, typed as the details object's runtime type.
                List<KeyValuePair<string, Type>> col = grpt.Header.GetType().GetProperties().Select(x => new KeyValuePair<string, Type>(x.Name, x.PropertyType)).ToList();
                col.Add(new KeyValuePair<string, Type>(detailsObjectTypeName, grpt.Details.GetType()));

                // The builder receives the header's short name as the type name, and the new
                // instance is filled by the loop below.
                DynamicObjectBuilder builder = new DynamicObjectBuilder(col, headerObjectTypeName);
                object dynamicObj = builder.GetNewInstance();
                for (int i = 0; i < col.Count; i++)
                {
                    // The details entry has no matching header property, so it is skipped here and
                    // set after the loop.
                    if (col[i].Key == detailsObjectTypeName)
                    {
                        continue;
                    }

                    PropertyInfo generatedProperty = builder.GeneratedType.GetProperty(col[i].Key);
                    PropertyInfo headerProperty = grpt.Header.GetType().GetProperty(col[i].Key);
                    ParameterInfo[] indexParameters = headerProperty.GetIndexParameters();
                    object headerValue;
                    if (indexParameters.Length != 0)
                    {
                        object[] indexValues = indexParameters.Select(x => x.Name).ToArray();
                        headerValue = headerProperty.GetValue(grpt.Header, indexValues);
                    }
                    else
                    {
                        headerValue = headerProperty.GetValue(grpt.Header, null);
                    }

                    // Each header value is written to the generated property that has the same
                    // name.
                    generatedProperty.SetValue(dynamicObj, headerValue, null);
                }

                builder.GeneratedType.GetProperty(detailsObjectTypeName).SetValue(dynamicObj, grpt.Details, null);
                toReturn = dynamicObj;
                if (grpt.HeaderVars != null)
                {
                    foreach (var item in grpt.HeaderVars)
                    {
                        Console.WriteLine("item.Key: " + item.Key + " + item.Value: " + (item.Value == null ? "" : item.Value.ToString()));
                    }
                }
            }
            else if (objType.IsGenericType)
            {
                if (objType.GetGenericTypeDefinition() == typeof(List<>)
                    || objType.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>))
                {
                    // The element at index is returned, so an empty list, or an index past the
                    // end, throws.
                    toReturn = (obj as System.Collections.IList)[index];
                }
            }
            else
            {
                // Any other object, including a non-generic collection, is used as it is, and
                // Process then decides whether to enumerate it.
                toReturn = obj;
            }

            return toReturn;
        }

        /// <summary>
        /// Replace layout variables with the values obtained from processing de object
        /// </summary>
        /// <param name="source"></param>
        /// <param name="matches"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string ReplaceVariables(string source, MatchCollection matches, object item, bool html, List<ReportPrintParameter> injectableData)
        {
            string[] props;
            try
            {
                // Each match rewrites the whole source with String.Replace, so a repeated
                // placeholder is filled at its first match, and later identical matches find
                // nothing left to replace.
                for (int i = 0; i < matches.Count; i++)
                {
                    string txt = matches[i].Value;
                    string rootWithoutTags;
                    if (html)
                    {
                        // For HTML both the encoded and the raw tags are removed, because the
                        // content regex accepts either form.
                        rootWithoutTags = txt.Replace(GetLeftTag(true, false), string.Empty).Replace(GetLeftTag(false, false), string.Empty).Replace(GetRightTag(true, false), string.Empty).Replace(GetRightTag(false, false), string.Empty);
                    }
                    else
                    {
                        rootWithoutTags = txt.Replace(GetLeftTag(false, false), string.Empty).Replace(GetRightTag(false, false), string.Empty);
                    }
                    int index = rootWithoutTags.IndexOf(".format", 0, StringComparison.InvariantCultureIgnoreCase);
                    // The substring skips the 8 characters of ".format(" and drops the closing
                    // parenthesis. For Invoice.Total.Format(N2), index is 13, so it starts at 21
                    // with length 24 - 13 - 9 = 2, which gives N2.
                    string formatter = index >= 0 ? rootWithoutTags.Substring(index + 8, rootWithoutTags.Length - index - 9) : null;

                    props = rootWithoutTags.Split(new char[] { '.' });
                    // With a format present, the last dotted segment is dropped from the path, so
                    // Invoice.Total.Format(N2) leaves Invoice and Total.
                    if (index >= 0 && props.Length > 1)
                    {
                        props = new string[props.Length - 1];
                        Array.Copy(rootWithoutTags.Split(new char[] { '.' }), props, rootWithoutTags.Split(new char[] { '.' }).Length - 1);
                    }

                    object layoutItem = null;
                    // The first segment only chooses the root, compared without regard to case,
                    // and is never looked up as a property. So <<Invoice.Number>> reads Number
                    // from item, and a placeholder with a single segment prints the root itself.
                    if (props[0].Equals("SolroMex", StringComparison.InvariantCultureIgnoreCase))
                    {
                        layoutItem = SolroMex.GetObject();
                    }
                    else if (props[0].Equals("CompanyInfo", StringComparison.InvariantCultureIgnoreCase))
                    {
                        layoutItem = GlobalVars.GlobalXConfigBE.CompanyInformation;
                    }
                    else if (props[0].Equals("CurrentUser", StringComparison.InvariantCultureIgnoreCase))
                    {
                        layoutItem = SystemSettings.CurrentUser;
                    }
                    else if (props[0].Equals("Parameter", StringComparison.InvariantCultureIgnoreCase) && injectableData != null)
                    {
                        System.Console.WriteLine();
                        // The parameter is found by a case-sensitive Caption equal to the last
                        // segment, and no match gives null, which clears the placeholder. Without
                        // injectableData, the Parameter root falls through to item.
                        layoutItem = injectableData.Find(x => x.Caption == props[props.Length - 1]);
                    }
                    else
                    {
                        layoutItem = item;
                    }

                    // The loop walks the remaining segments, and a null at any step ends the walk.
                    for (int j = 1; layoutItem != null && j < props.Length; j++)
                    {
                        string propertiesetName = props[j];

                        if (layoutItem is ReportPrintParameter)
                        {
                            // A found parameter always yields its Value property, whatever the
                            // segment says, so <<Parameter.StartDate>> prints the Value of the
                            // parameter captioned StartDate.
                            propertiesetName = "Value";
                        }

                        // Property names are matched case-sensitively through TypeDescriptor.
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(layoutItem).Find(propertiesetName, false);
                        // If the property is missing on an ExtendableObject, CustomValues is
                        // searched under the last two path segments joined by a dot, such as
                        // Invoice.Extra, and the walk ends there. Other objects get one retry with
                        // the previous and current segments joined, and if that also fails the
                        // current object is kept for the next segment.
                        if (pd != null)
                        {
                            layoutItem = pd.GetValue(layoutItem);
                        }
                        else if (layoutItem is ExtendableObject)
                        {
                            ((ExtendableObject)layoutItem).CustomValues.TryGetValue(string.Join(".", props, props.Length - 2, 2), out layoutItem);
                            break;
                        }
                        else
                        {
                            propertiesetName = props[j - 1] + "." + propertiesetName;
                            pd = TypeDescriptor.GetProperties(layoutItem).Find(propertiesetName, false);

                            if (pd != null)
                            {
                                layoutItem = pd.GetValue(layoutItem);
                            }
                        }

                        if (layoutItem == null)
                        {
                            break;
                        }
                    }

                    if (layoutItem != null)
                    {
                        string result;
                        if (string.IsNullOrWhiteSpace(formatter))
                        {
                            // Without a formatter, a Bitmap becomes an inline img tag holding a
                            // base64 PNG data URI, and any other value uses its ToString.
                            if (layoutItem is System.Drawing.Bitmap)
                            {
                                Bitmap bmpValue = (Bitmap)layoutItem;
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    bmpValue.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                    result = "<img src=\"data:image/png;base64," + Convert.ToBase64String(stream.ToArray()) + "\"/>";
                                }
                            }
                            else
                            {
                                result = layoutItem.ToString();
                            }
                        }
                        else
                        {
                            // The formatter becomes a composite format item, so N2 gives
                            // string.Format("{0:N2}", value), formatted in the current culture.
                            result = string.Format("{0:" + formatter + "}", layoutItem);
                        }
                        source = source.Replace(txt, result);
                    }
                    else
                    {
                        // A placeholder that cannot be resolved is removed rather than left in the
                        // text.
                        source = source.Replace(matches[i].Value, string.Empty);
                    }
                }
            }
            catch
            { }

            // Any exception stops the loop but keeps the replacements already made, so the result
            // may still contain unfilled placeholders.
            return source;
        }
        #endregion

        
    }
}
