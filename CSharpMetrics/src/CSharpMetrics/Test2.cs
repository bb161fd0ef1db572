/*
 * A class holding one empty method under documentation comment lines.
 */
using System.IO.Compression;

namespace CSharpMetrics
{
    class Test2
    {

        ///
        /// Comments
        /// 
        public void Nothing() { }
    }
}
