/*
 * Concrete client type that CYRARIX uses as its type argument; it adds no members.
 */
namespace CYRARIX
{
    public class CYRARIXClient : CYRARIXClientPC {
    }
}
