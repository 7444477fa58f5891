/*
 * Response subtype that adds a balance to the base response fields.
 */
using com.telbeno.common.network;

namespace com.telbeno.cabinet.model
{

public class ConsumeTicketFailedResponse : Response
{
    public int balance;
}

}
