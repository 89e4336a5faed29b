/*
 * Prints the text of every node that each XPath query selects, reading XML from the named files or
 * from standard input. Main gathers "-q" queries and file paths, then calls Process once per
 * source, which loads the whole document and runs every query in the given order. Bad arguments
 * exit with code 1, and any exception exits with code 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mivira.XmlQuery
{
    class Program
    {
        static void Usage()
        {
            Console.Error.WriteLine("usage: hquery [-q <xpath-query>]... [<input-file>...]");
            Console.Error.WriteLine("Queries input XML (defaults to standard input) for xpath locations and prints inner text of all found.");
            Console.Error.WriteLine("At least one query must be specified.");
            Environment.Exit(1);
        }

        static void Process(TextReader source, IEnumerable<string> xpaths)
        {
            var document = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs that the input
            // references.
            document.XmlResolver = null;
            document.Load(source);
            foreach (var xpath in xpaths)
            {
                // The namespace manager has no prefixes added, so a query that uses a prefix
                // throws and the run exits with code 2.
                var nodes = document.SelectNodes(xpath, new XmlNamespaceManager(document.NameTable));
                if (nodes != null)
                {
                    foreach (var node in nodes)
                    {
                        // InnerText joins all descendant text, so <a>x<b>y</b></a> prints "xy".
                        if (node is XmlAttribute)
                            Console.WriteLine(((XmlAttribute)node).Value);
                        else
                            Console.WriteLine(((XmlNode)node).InnerText);
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            var xpaths = new List<string>();
            var sourceFiles = new List<string>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch(args[i])
                    {
                        case "-q":
                            // A trailing "-q" with nothing after it calls Usage before args is
                            // read past its end.
                            i ++;
                            if (i >= args.Length)
                                Usage();
                            xpaths.Add(args[i]);
                            break;
                        default:
                            sourceFiles.Add(args[i]);
                            break;
                    }
                }
                if (xpaths.Count == 0)
                    Usage();
                if (sourceFiles.Count == 0)
                    Process(Console.In, xpaths);
                else
                {
                    foreach(var sourceFile in sourceFiles)
                    {
                        // A failure in one file ends the run, so any later files are not read.
                        using (var source = File.OpenText(sourceFile))
                            Process(source, xpaths);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Environment.Exit(2);
            }
        }
    }
}
