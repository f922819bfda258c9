/*
 * Returns a new, empty ArrayList on every call, whatever arguments are passed.
 */
using System.Collections;

namespace iQSAsst
{
    public class ClsCoalition
    {
        public ArrayList DoArrayListXM(ArrayList BulkParam , bool IFEncrypt)
        {
            return new ArrayList(); // 傳回值

        }
    }
}
