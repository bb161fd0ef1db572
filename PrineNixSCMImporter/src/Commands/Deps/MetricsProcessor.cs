/*
 * Computes fan-in, fan-out and cohesion metrics for the classes and methods of one changeset and
 * writes them to the database. PreProcess first maps each tracked file to the version IDs created
 * since the last processed changeset. The Process overloads then walk the file, class and method
 * scopes, filling the Classes and Methods state and binding it to the current file's state object.
 * PostProcess removes self-references, writes per-version, per-class and per-method rows, and
 * records the changeset so the next run starts after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ManyConsole;

using PrineNix.SCMImporter.Collections;
using PrineNix.SCMImporter.Commands.Deps.State;

using M = PrineNix.SCMImporter.Models;


namespace PrineNix.SCMImporter.Commands.Deps
{
    internal class MetricsProcessor : Processor
    {
        #region step fields

        /// <summary>
        /// Static, so it outlives any one instance: it holds the last changeset that finished
        /// PostProcess.
        /// </summary>
        protected static int? PreviousVersion;
        /// <summary>
        /// State object of the file being walked, or null when no version of that file matched.
        /// </summary>
        protected State.File FileVersion;

        /// <summary>
        /// Keyed by full class name and filled through GetClass.
        /// </summary>
        protected Dictionary<string, Class> Classes = new Dictionary<string, Class>();
        /// <summary>
        /// Keyed by method full name alone, not by class.
        /// </summary>
        protected Dictionary<string, Method> Methods = new Dictionary<string, Method>();

        /// <summary>
        /// Keyed by the file id taken from the Versions table.
        /// </summary>
        protected Dictionary<int, File> Files = new Dictionary<int, File>();

        #endregion


        public override void PreProcess()
        {
            // With no earlier run the range is only the current changeset. After changeset 10,
            // processing changeset 14 queries the names 11 through 14.
            var start = PreviousVersion.HasValue ? PreviousVersion + 1 : Changeset.ChangesetId;

            var validVersions =
                Database.Query<M.Version>(@"
                SELECT * FROM Versions
                WHERE CAST(Name AS INTEGER) BETWEEN ? AND ?", start, Changeset.ChangesetId);

            foreach (var version in validVersions)
            {
                State.File file;
                // Get-or-create, so each file gets one State.File that lists every matching
                // version id.
                if (!Files.TryGetValue(version.File, out file))
                    Files[version.File] = file = new State.File();
                file.VersionIDs.Add(version.ID);
            }
        }

        public override void PostProcess()
        {
            // Must run before the saves, because FanIn and FanOut are read from the In and Out
            // sets at insert time.
            RemoveOwnReferences();
            SaveVersionedResults();

            SaveClassResults();
            SaveMethodResults();

            // Set last so the next PreProcess range begins just after this changeset.
            PreviousVersion = Changeset.ChangesetId;
        }

        /// <summary>
        /// Removes references of classes and methods to their own class.
        /// </summary>
        protected void RemoveOwnReferences()
        {
            foreach (var klass in Classes.Values)
            {
                klass.In.Remove(klass.Name);
                klass.Out.Remove(klass.Name);
            }

            // Methods drop their declaring class from In and Out, so references within the same
            // class are not counted.
            foreach (var method in Methods.Values)
            {
                method.In.Remove(method.ClassName);
                method.Out.Remove(method.ClassName);
            }
        }

        /// <summary>
        /// Saves the metric results associated with the versioned file.
        /// </summary>
        protected void SaveVersionedResults()
        {
            foreach (var file in Files.Values)
            {
                // insert results for versioned file constructs associated with this single file
                foreach (var vid in file.VersionIDs)
                {
                    foreach (var klass in file.Classes)
                    {
                        Database.Insert(new M.Deps.VersionedClass {
                            ID = vid,
                            FI = klass.FanIn,
                            FO = klass.FanOut,
                            Cohesion = klass.Cohesion
                        });
                    }

                    foreach (var method in file.Methods)
                    {
                        Database.Insert(new M.Deps.VersionedMethod {
                            ID = vid,
                            FI = method.FanIn,
                            FO = method.FanOut,
                            Cohesion = method.Cohesion
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Saves metrics for individual classes.
        /// </summary>
        protected void SaveClassResults()
        {
            // One row per class, tagged with the current changeset id.
            foreach (var klass in Classes.Values)
            {
                Database.Insert(new M.Deps.ClassMetric {
                    Version = Changeset.ChangesetId,
                    Class = klass.Name,
                    FI = klass.FanIn,
                    FO = klass.FanOut,
                    Cohesion = klass.Cohesion
                });
            }
        }

        /// <summary>
        /// Saves metrics for individual methods.
        /// </summary>
        protected void SaveMethodResults()
        {
            // One row per method, tagged with the current changeset id.
            foreach (var method in Methods.Values)
            {
                Database.Insert(new M.Deps.MethodMetric {
                    Version = Changeset.ChangesetId,
                    Method = method.Name,
                    FI = method.FanIn,
                    FO = method.FanOut,
                    Cohesion = method.Cohesion
                });
            }
        }


        public override void Process(
            CSharpDeps.Scopes.Solution solution,
            CSharpDeps.Scopes.Project project,
            CSharpDeps.Scopes.File file)
        {
            // temporarily bind this version of the file to the appropriate state object
            FileVersion = null;
            // FileVersion is reset first so a file without a match does not keep the previous
            // file's binding. TryGetValue leaves it null when the id is not in Files.
            if (File.TFSFile != null)
                Files.TryGetValue(File.TFSFile.Value, out FileVersion);

            base.Process(solution, project, file);
        }

        public override void Process(
            CSharpDeps.Scopes.File file,
            CSharpDeps.Scopes.Namespace ns,
            CSharpDeps.Scopes.Class klass)
        {
            var vklass = GetClass(klass.FullName);


            // For each property, n accesses across all methods add n(n-1)/2 pairs, so 3 accesses
            // add 3. The total is integer-divided by the method count, so 3 over 2 methods gives
            // 1. Classes without methods get -1.
            var sumCohesion = 0;

            // for all properties in this class
            foreach (var prop in klass.Properties)
            {
                // Property types count toward the class's fan-out.
                vklass.Out.Add(prop.Type.FullName);

                // count occurrences of this property
                var propCount = 0;
                // Member accesses are matched against this fully qualified property name.
                var propName = $"{klass.FullName}.{prop.Name}";

                // for all methods in this class
                foreach (var method in klass.Methods)
                {
                    // for all member accesses of this method
                    foreach (var memberAccess in method.MemberAccesses.Values)
                        if (memberAccess.FullName == propName)
                            propCount ++;
                }

                // add occurrence pairs and add them to total sum counter
                sumCohesion += (propCount * (propCount - 1)) / 2;
            }

            // determine final cohesion value
            vklass.Cohesion = klass.Methods.Count() > 0
                ? sumCohesion / klass.Methods.Count()
                : -1;


            base.Process(file, ns, klass);
        }

        public override void Process(
            CSharpDeps.Scopes.File file,
            CSharpDeps.Scopes.Namespace ns,
            CSharpDeps.Scopes.Class klass,
            CSharpDeps.Scopes.Method method)
        {
            var klassName = klass.FullName;

            var vklass = GetClass(klassName);
            var vmethod = GetMethod(klassName, method.FullName);

            // Only files with a matched version record their classes and methods, and the sets
            // keep each one only once.
            if (FileVersion != null)
            {
                // bind class to the file version object
                FileVersion.Classes.Add(vklass);

                // bind method to the file version object
                FileVersion.Methods.Add(vmethod);
            }


            // Each call adds the callee's class to this class's and this method's Out, and adds
            // this class to the callee class's and callee method's In.
            foreach (var invocation in method.Invocations.Values)
            {
                var invokee = invocation.Class.FullName;

                vklass.Out.Add(invokee);
                vmethod.Out.Add(invokee);

                GetClass(invokee).In.Add(klassName);
                GetMethod(invokee, invocation.FullName).In.Add(klassName);
            }


            // Distinct names of own-class members that this method accesses.
            var ownMembersAccessed = new HashSet<string>();

            foreach (var access in method.MemberAccesses.Values)
            {
                var accessKlass = access.Class.FullName;

                vklass.Out.Add(accessKlass);
                vmethod.Out.Add(accessKlass);

                // Unlike invocations, accesses update only the accessed class's In and no method
                // entry.
                GetClass(accessKlass).In.Add(klassName);

                if (accessKlass == klassName)
                    ownMembersAccessed.Add(access.Name);
            }

            // Integer division of distinct own members by distinct referenced classes. Out still
            // includes the own class until PostProcess, so 2 own members over 4 classes give 0 and
            // 3 over 3 give 1. An empty Out gives -1.
            vmethod.Cohesion = vmethod.Out.Count() > 0
                ? ownMembersAccessed.Count() / vmethod.Out.Count()
                : -1;
        }


        protected Class GetClass(string name)
        {
            Class klass;
            // Get-or-create, so a new Class starts with empty In and Out sets.
            if (Classes.TryGetValue(name, out klass))
                return klass;

            return Classes[name] = new Class { Name = name };
        }

        protected Method GetMethod(string klass, string name)
        {
            Method method;
            // The lookup uses the name alone, so klass is stored only when the entry is first
            // created.
            if (Methods.TryGetValue(name, out method))
                return method;

            return Methods[name] = new Method { ClassName = klass, Name = name };
        }
    }
}
