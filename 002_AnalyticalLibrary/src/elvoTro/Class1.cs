/*
 * Declares an empty public class with no members.
 */
namespace elvoTro
{
    public class Class1
    {
    }
}
