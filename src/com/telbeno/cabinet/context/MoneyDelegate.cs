/*
 * Declares a parameterless delegate type whose target returns an int.
 */
namespace com.telbeno.cabinet.context
{
    public delegate int MoneyDelegate();
}
