/*
 * Maps product names to model paths, read once from ProductModels.xml beside the executing
 * assembly when the class is first used. Each Product element beneath a Family beneath the
 * Products root maps its name to a three-entry path: "Families", the family name, the product
 * name. Keys match regardless of case. If reading fails, the error is logged and any entries added
 * before the failure are kept, so Products may be empty but is not null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace ObleNex.IQPhoenix.Utils
{
    static class ProductModels
    {
        private static readonly Dictionary<string, CaseInsensitiveList> products;

        static ProductModels()
        {
            // Any exception thrown while loading is caught inside Parse, so this static
            // constructor finishes and leaves at least an empty dictionary.
            products = Parse();
        }

        public static Dictionary<string, CaseInsensitiveList> Products
        {
            get { return products; }
        }

        private static Dictionary<string, CaseInsensitiveList> Parse()
        {
            Program.logger.Info("Parsing ProductModels.xml");

            Dictionary<string, CaseInsensitiveList> products =
                new Dictionary<string, CaseInsensitiveList>(StringComparer.OrdinalIgnoreCase);

            StreamReader streamReader = null;

                try
                {
                    // The file is found relative to the assembly's folder, not the process's
                    // working directory.
                    string productModels = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "ProductModels.xml");

                    streamReader = new StreamReader(productModels);

                    XmlDocument xmlDocument = new XmlDocument();
                    // A null resolver keeps the load from fetching external resources such as
                    // DTDs.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(streamReader);

                    XPathNavigator navigator = xmlDocument.CreateNavigator();

                    // Selecting from the document node matches only a root element named Products;
                    // any other root yields no entries.
                    XPathNodeIterator products_nodeIterator = navigator.Select("Products");

                    while (products_nodeIterator.MoveNext())
                    {
                        XPathNavigator products_node = products_nodeIterator.Current;

                        // The descendant axis finds Family elements at any depth, not just direct
                        // children.
                        XPathNodeIterator family_nodeIterator = products_node.Select("descendant::Family");

                        if (family_nodeIterator != null)
                        {
                            while (family_nodeIterator.MoveNext())
                            {
                                XPathNavigator family_node = family_nodeIterator.Current;

                                string familyName = family_node.GetAttribute("name", "");

                                XPathNodeIterator product_nodeIterator = family_node.Select("descendant::Product");

                                if (product_nodeIterator != null)
                                {
                                    while (product_nodeIterator.MoveNext())
                                    {
                                        XPathNavigator product_node = product_nodeIterator.Current;

                                        string productName = product_node.GetAttribute("name", "");

                                        CaseInsensitiveList productModelPath = new CaseInsensitiveList();

                                        productModelPath.Add("Families");
                                        productModelPath.Add(familyName);
                                        productModelPath.Add(productName);

                                        // A product name that appears twice takes its last entry.
                                        products[productName] = productModelPath;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Program.logger.Error("ProductModels.xml could not be read: " + ex.Message, ex);
                }

                finally
                {
                    if (streamReader != null)
                    {
                        // The reader is closed on every path, including after a parse failure.
                        streamReader.Close();
                    }
                }

                return products;
        }
    }
}
