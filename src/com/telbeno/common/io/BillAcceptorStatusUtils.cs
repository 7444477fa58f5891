/*
 * Classifies bill acceptor statuses: isError returns true only for the four ERROR_ values listed
 * and false for every other status.
 */
namespace com.telbeno.common.io
{
    public class BillAcceptorStatusUtils
    {
        public static bool isError(BillAcceptorStatus status)
        {
            switch (status)
            {
                case BillAcceptorStatus.ERROR_GENERIC:
                case BillAcceptorStatus.ERROR_JAM:
                case BillAcceptorStatus.ERROR_STACKER_OPEN:
                case BillAcceptorStatus.ERROR_STACKER_FULL:
                    return true;
            }

            return false;
        }
    }
}
