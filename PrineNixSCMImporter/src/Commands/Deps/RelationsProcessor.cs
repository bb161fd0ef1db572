/*
 * Records dependencies between code members as an append-only history of relation rows, one row
 * per change in a caller/callee pair. Each row holds the new Count and its Delta from the previous
 * Count, stamped with the changeset. Member and current-relation caches are kept per solution in
 * static state, which the database fills once per process. Callers must run PreProcess, then
 * PrepareForSolution, then PrepareForProject for each project, then Process, then PostProcess.
 * Lookups and inserts mark relations as touched. PostProcess writes a closing row for each
 * relation in a processed solution that was cleared and never touched again.
 */
using CSharpDeps.Scopes;
using PrineNix.SCMImporter.Collections;
using PrineNix.SCMImporter.Models.Deps;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using File = CSharpDeps.Scopes.File;

namespace PrineNix.SCMImporter.Commands.Deps
{
    class RelationsProcessor : Processor
    {
        /// <summary>
        /// Per-solution caches: Relations holds the newest row for each pair, keyed by caller ID
        /// then callee ID. Name2Member and ID2Member give the same members by full name and by ID.
        /// Processed marks solutions that were seen in this run.
        /// </summary>
        public class SolutionState
        {
            public bool Processed = false;
            public TwoKeyDictionary<int, int, Relation> Relations = new TwoKeyDictionary<int, int, Relation>();
            public Dictionary<int, Member> ID2Member = new Dictionary<int, Member>();
            public Dictionary<string, Member> Name2Member = new Dictionary<string, Member>();
        };

        /// <summary>
        /// Static, so every RelationsProcessor instance in the process shares the caches, and they
        /// are loaded from the database only once.
        /// </summary>
        protected static bool Initialized = false;
        protected static Dictionary<int, SolutionState> Solutions = new Dictionary<int, SolutionState>();

        protected SolutionState State;

        public override void PreProcess()
        {
            if (!Initialized) {
                MapMembers();
                MapRelations();

                Initialized = true;
            }
        }

        protected void MapMembers()
        {
            // Builds both member maps for each solution; a later row with the same full name
            // replaces an earlier one in Name2Member.
            var members = Database.Table<Member>();
            foreach (var member in members) {
                var state = GetState(member.Solution);
                state.Name2Member[member.FullName] = member;
                state.ID2Member[member.ID] = member;
            }
        }

        protected void MapRelations()
        {
            // For each caller/callee pair, keeps only the row with the highest ID, which is its
            // latest state. The outer filter then drops pairs whose latest row has Count 0, so
            // closed relations start out absent from the cache.
            var relations = Database.Query<Relation>(@"
                SELECT r.* FROM D_TFS_Deps_Relations r
                INNER JOIN (
                    SELECT *, MAX(ID) AS MaxID
                    FROM D_TFS_Deps_Relations
                    GROUP BY Caller, Callee)
                AS j ON r.ID = j.MaxID
                WHERE r.Count <> 0");

            foreach (var relation in relations) {
                var state = GetState(relation.Solution);
                state.Relations[relation.Caller, relation.Callee] = relation;
            }
        }

        public override void PostProcess()
        {
            // The Processed flag is reset here, so the next run closes relations only for
            // solutions that the next run prepares again.
            foreach (var state in Solutions.Values.Where(s => s.Processed)) {
                state.Processed = false;

                var removed = state.Relations.Map.Values.Where(r => !r.Touched && r.Count > 0).ToArray();

                // The closing row cancels the whole last count. For example, Count 3 becomes a row
                // with Delta -3 and Count 0. Solution and Project are copied so InsertRelation
                // keeps them rather than using the current context.
                foreach (var relation in removed.Select(r => new Relation() { Delta = -r.Count, Count = 0, Caller = r.Caller, Callee = r.Callee, Type = r.Type , Solution=r.Solution, Project = r.Project })) {
                    InsertRelation(relation);
                }
            }
        }


        /// <summary>
        /// Creates an empty state the first time a solution ID is seen.
        /// </summary>
        protected SolutionState GetState(int solutionID)
        {
            SolutionState state;
            if (Solutions.TryGetValue(solutionID, out state))
                return state;
            return Solutions[solutionID] = new SolutionState();
        }

        /// <summary>
        /// Must run before any Process call for the solution, because FindMember and FindRelation
        /// read State.
        /// </summary>
        public void PrepareForSolution(Models.Deps.Solution solution)
        {
            State = GetState(solution.ID);
            State.Processed = true;
        }

        /// <summary>
        /// Clears Touched only for this project's relations, so PostProcess can close those that
        /// this pass never looks up or inserts again.
        /// </summary>
        public void PrepareForProject(Models.Deps.Project project)
        {
            var relations = State.Relations.Map.Values.Where(r => r.Project == project.ID);

            foreach (var relation in relations) {
                relation.Touched = false;
            }
        }

        /// <summary>
        /// Records the class as a member in the current file, then its inherits, implements and
        /// property-type relations. It then calls the base overload so each method is processed.
        /// </summary>
        public override void Process(File file, Namespace ns, Class klass)
        {
            var from = FindMember(klass.FullName, () => new Member() {
                File = File.ID,
                Namespace = ns.FullName,
                Class = klass.Name,
                Type = ClassType(klass.Type)
            });

            UpdateMemberFile(from);

            if (klass.Inherits != null) {
                var to = FindClass(klass.Inherits);

                EnsureRelation(from, to, Relation.Types.Inherits);
            }

            foreach (var implement in klass.Implements) {
                var to = FindClass(implement);

                EnsureRelation(from, to, Relation.Types.Implements);
            }

            foreach (var property in klass.Properties) {
                // For example, class "Ns.C" with property "P" gives the member name "Ns.C.P".
                var fullName = String.Format("{0}.{1}", klass.FullName, property.Name);
                var member = FindMember(fullName, () => new Member() {
                    File = File.ID,
                    Namespace = ns.FullName,
                    Class = klass.Name,
                    Name = property.Name,
                    Type = Member.Types.Property
                });

                UpdateMemberFile(member);

                var isa = FindClass(property.Type);
                EnsureRelation(member, isa, Relation.Types.IsA);
            }

            base.Process(file, ns, klass);
        }

        public override void Process(File file, Namespace ns, Class klass, Method method)
        {
            var from = FindMember(method.FullName, () => new Member() {
                File = File.ID,
                Namespace = ns.FullName,
                Class = klass.Name,
                Name = method.Name,
                Type = MethodType(method.Name)
            });

            UpdateMemberFile(from);

            foreach (var invocation in method.Invocations.Values) {
                // Registers the invoked class as a member before the invoked method.
                FindClass(invocation.Class);
                // Callee members are created without a File and are not moved by UpdateMemberFile,
                // since only the caller is known to live in the current file.
                var to = FindMember(invocation.FullName, () => new Member() {
                    Namespace = invocation.Class.Namespace,
                    Class = invocation.Class.Name,
                    Name = invocation.Name,
                    Type = MethodType(invocation.Name)
                });

                // The delta is the new count minus the latest recorded count. With 3 recorded and
                // 5 found, a row with Count 5 and Delta 2 is written. With equal counts no row is
                // written, but the lookup has already marked the relation touched, so PostProcess
                // does not close it.
                int delta = CalculateDelta(from, to, invocation.Invocations);

                if (delta != 0) {
                    InsertRelation(new Relation() {
                        Delta = delta,
                        Count = invocation.Invocations,
                        Caller = from.ID,
                        Callee = to.ID,
                        Type = to.Type == Member.Types.Constructor ? Relation.Types.Construct : Relation.Types.Call
                    });
                }
            }

            foreach (var access in method.MemberAccesses.Values) {
                FindClass(access.Class);
                var to = FindMember(access.FullName, () => new Member() {
                    Namespace = access.Class.Namespace,
                    Class = access.Class.Name,
                    Name = access.Name,
                    Type = Member.Types.Property
                });

                int delta = CalculateDelta(from, to, access.Accesses);

                if (delta != 0) {
                    InsertRelation(new Relation() {
                        Delta = delta,
                        Count = access.Accesses,
                        Caller = from.ID,
                        Callee = to.ID,
                        Type = Relation.Types.Access
                    });
                }
            }
        }

        /// <summary>
        /// A pair with no cached relation yields the full count as its delta.
        /// </summary>
        protected int CalculateDelta(Member from, Member to, int count)
        {
            var relation = FindRelation(from, to);
            return relation != null ? count - relation.Count : count;
        }

        /// <summary>
        /// Any name beginning with ".ctor" counts as a constructor; every other name counts as a
        /// plain method.
        /// </summary>
        protected static Member.Types MethodType(string name)
        {
            return name.StartsWith(".ctor") ? Member.Types.Constructor : Member.Types.Method;
        }

        /// <summary>
        /// Any class kind not listed maps to Member.Types.Class.
        /// </summary>
        protected static Member.Types ClassType(Class.Types type)
        {
            switch (type) {
                case Class.Types.Class:
                    return Member.Types.Class;
                case Class.Types.Enum:
                    return Member.Types.Enum;
                case Class.Types.Interface:
                    return Member.Types.Interface;
                case Class.Types.Struct:
                    return Member.Types.Struct;
                default:
                    return Member.Types.Class;
            }
        }

        /// <summary>
        /// Writes to the database only when the member is recorded under another file, moving it to
        /// the current one.
        /// </summary>
        protected void UpdateMemberFile(Member member)
        {
            if (member.File != File.ID) {
                member.File = File.ID;
                Database.Update(member);
            }
        }

        protected Member FindClass(ClassReference klass)
        {
            return FindMember(klass.FullName, () => new Member() {
                Namespace = klass.Namespace,
                Class = klass.Name,
                Type = ClassType(klass.Type)
            });
        }

        /// <summary>
        /// On a cache miss, builds the member, stamps it with the current solution, and inserts it.
        /// An insert error is only logged. The member is then cached under its name and under its
        /// ID as it stands after the insert, so later lookups in this solution reuse it.
        /// </summary>
        protected Member FindMember(string name, Func<Member> creator)
        {
            Member member;
            if (!State.Name2Member.TryGetValue(name, out member)) {
                member = creator();
                member.Solution = Solution.ID;
                Try(() => Database.Insert(member));
                State.Name2Member[name] = member;
                State.ID2Member[member.ID] = member;
            }
            return member;
        }

        /// <summary>
        /// Marking the relation touched as a side effect of the lookup is what keeps it from being
        /// closed in PostProcess.
        /// </summary>
        protected Relation FindRelation(Member from, Member to)
        {
            if (State.Relations.ContainsKey(from.ID, to.ID)) {
                var r = State.Relations[from.ID, to.ID];
                r.Touched = true;
                return r;
            }
            return null;
        }

        protected void EnsureRelation(Member from, Member to, Relation.Types type)
        {
            // Structural relations (inherits, implements, is-a) have no count. They are inserted
            // with Count 1 and then only kept alive; one whose latest row closed it (Count 0) is
            // inserted again.
            var relation = FindRelation(from, to);
            if (relation == null || relation.Count == 0) {
                InsertRelation(new Relation() {
                    Delta = 1,
                    Count = 1,
                    Caller = from.ID,
                    Callee = to.ID,
                    Type = type
                });
            }
        }

        /// <summary>
        /// Stamps the row with the changeset and fills solution and project from the current
        /// context when Solution is 0. It then makes the row the current relation for its pair, so
        /// later deltas compare against the new Count.
        /// </summary>
        protected void InsertRelation(Relation relation)
        {
            relation.Revision = Changeset.ChangesetId;
            relation.Touched = true;

            if (relation.Solution == 0) {
                relation.Solution = Solution.ID;
                relation.Project = Project.ID;
            }

            Database.Insert(relation);
            GetState(relation.Solution).Relations[relation.Caller, relation.Callee] = relation;
        }
    }
}
