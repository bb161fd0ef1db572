/*
 * Empty class in a namespace named global, separate from $global.
 */
namespace global
{
    class Test
    {
    }
}
