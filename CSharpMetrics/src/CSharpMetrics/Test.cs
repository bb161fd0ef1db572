/*
 * Plain class containing the constructs the analyzer counts: a nested class, properties, a backing
 * field, a multi-label switch and branch-heavy logic.
 */
using System;
using System.IO.Compression;

namespace CSharpMetrics
{
    class Test
    {
        protected class Inner
        {
            public void Method() {}
        }

        public TimeZone TimeZone { get; set;}
        
        DateTime date;

        public DateTime Date 
        {
            get { return date; }
            set { date = value; }
        }

        public Test(DateTime date)
        {
            this.Date = date;
        }

        /// <summary>
        /// Through MethodVisitor this scores complexity 4 (one plus one per switch section) and
        /// three invocations for the Console.WriteLine calls, with prototype Switch(int).
        /// </summary>
        protected void Switch(int input)
        {
            switch (input)
            {
                case 0:
                case 1:
                    Console.WriteLine("0-1");
                    break;
                case 2:
                case 3:
                case 4:
                    Console.WriteLine("2-4");
                    break;
                default:
                    Console.WriteLine("Other");
                    break;
            };
        }

        /// <summary>
        /// Traced through MethodVisitor: start at 1, add 1 for each of the four ifs, 1 for the ?:
        /// in a condition, 1 for the while and 1 for each of the three returns inside blocks,
        /// giving 10. The || and &amp;&amp; add nothing, and the six Switch calls give six
        /// invocations.
        /// </summary>
        public void Logic(int a, int b, int c)
        {
            if (a == 0 || a > 4)
            {
                if ((c == 4) ? (a == 1) : (b == 2))
                {
                    Switch(b);

                    return;
                }

                Switch(a);

                return;
            }
            else
            {
                if (b == 2)
                {
                    Switch(b);

                    while (a-- > 0)
                    {
                        Switch(a);
                    }

                    return;
                }

                Switch(c);

                if (b == 2 && a == 2 && b == 2)
                {
                    Switch(c);
                }
            }
        }

        
        public override string ToString()
        {
            return this.Date.ToLongTimeString();
        }
    }
}
