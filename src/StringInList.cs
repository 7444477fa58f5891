/*
 * Property attribute carrying string choices. The list is either fixed, or fetched each time List
 * is read by invoking a public static parameterless method found by name.
 */
using System;
using System.Reflection;
using UnityEngine;

public class StringInList : PropertyAttribute
{
    public delegate string[] GetStringList();

    MethodInfo method;
    string[] list;
	
    public StringInList( params string[] list )
    {
        this.list = list;
    }
    public StringInList( Type type, string methodName )
    {
        // Fallback returned when the named method is missing or its result is not a string array.
        this.list = new string[] { "all" };

        this.method = type.GetMethod( methodName );
        if( this.method == null )
            Debug.LogError( "NO SUCH METHOD " + methodName + " FOR " + type );
    }
    public string[] List
    {
        get
        {
            if( this.method == null )
                return this.list;
            string[] list = this.method.Invoke( null, null ) as string[];
            if(list == null)
                list = this.list;
            

            return list;
        }
    }
}
