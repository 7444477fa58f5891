/*
 * Abstract sender base that adds no members of its own.
 */
using UnityEngine;


namespace SlotsGame.SharedResources
{
    public abstract class Chainable : Sender_Generic
    {

    }
}
