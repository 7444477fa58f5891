/*
 * Cabinet doors; BELLY is 0 and so the default value.
 */
namespace com.telbeno.common.model
{
	public enum DoorType
	{
		BELLY,
		CASHBOX,
		LOGIC,
		MAIN
	}
}
