/*
 * Prints the analysed Scopes tree as indented text. It goes solution, project, file, namespace,
 * class, method, and under each method it lists the recorded invocations and member accesses as
 * "value => name" lines. Only the classes held directly in a namespace's Classes are printed;
 * nested classes kept in Class.Children are not reached here.
 */
using System;
using CSharpDeps.Scopes;

namespace CSharpDeps
{
    class ResultsWriter
    {
        public void Write(Scopes.Solution solution)
        {
            foreach (var project in solution.Projects)
            {
                foreach (var file in project.Files)
                {
                    Console.WriteLine(file.Path);
                    Console.WriteLine("--------------------");

                    foreach (var ns in file.Namespaces.Values)
                    {
                        foreach (var klass in ns.Classes.Values)
                        {
                            Console.WriteLine("- {0}", klass.FullName);
                            Console.WriteLine();

                            foreach (var method in klass.Methods)
                            {
                                Console.WriteLine("> {0}", method.Name);
                                
                                foreach (var invocation in method.Invocations.Values)
                                {
                                    // The tab puts these entries under the "> name" heading of
                                    // their method.
                                    Console.WriteLine("\t{0} => {1}", invocation.Invocations, invocation.Name);
                                }

                                foreach (var access in method.MemberAccesses.Values)
                                {
                                    Console.WriteLine("\t{0} => {1}", access.Accesses, access.FullName);
                                }
                            }
                            Console.WriteLine();
                        }
                    }
                }
            }
        }
    }
}
