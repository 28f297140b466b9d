/*
 * Declares TMSocket as a public class with no members at all.
 */
namespace WindowsFormsApplication3
{
    public class TMSocket

    {
    }
}
