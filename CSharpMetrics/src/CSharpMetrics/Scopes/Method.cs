/*
 * Holds the metrics gathered for one method: parameter types, complexity, invocation count,
 * maximum nesting depth and line counts. It also builds a prototype string from the name and
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;

namespace CSharpMetrics.Scopes
{
    /// <summary>
    /// The Method Scope object
    /// </summary>
    public class Method
    {
        public Class Class { get; private set; }
        public string Name { get; private set; }
        protected List<string> parameters = new List<string>();

        public List<string> Params
        {
            get { return parameters; }
        }
        public int NrParams 
        {
            get
            {
                return Params.Count;
            }
        }
        public int Complexity { get; set; }
        public int Invocations { get; set; }
        public int MaxDepth { get; set; }
        public int LOC { get; set; }
        public int CLOC { get; set; }

        public string Prototype
        {
            get
            {
                // A method named Logic with parameter types int, int, int gives Logic(int, int,
                // int); with no parameters it gives Logic().
                return string.Format("{0}({1})", this.Name, string.Join(", ", this.Params));
            }
        }

        public Method(Class klass, string name)
        {
            this.Class = klass;
            this.Name = name;
            this.Invocations = 0;
            // One path through a body with no branches; MethodVisitor adds one per decision point.
            this.Complexity = 1;
        }

        public void AddParam(string param)
        {
            this.Params.Add(param);
        }
    }
}
