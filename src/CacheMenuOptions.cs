/*
 * Declares CacheMenuOptions, a class with no members or behaviour.
 */
using SystemIO = System.IO;
using UnityEngine;

public class CacheMenuOptions
{
}
