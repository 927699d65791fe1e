/*
 * Extension methods that invoke an Action of zero to four arguments only when it is not null, so
 * raising an event with no subscribers does nothing instead of throwing.
 */
using System;

public static class DelegateExtensions
{
    public static void SafeInvoke(this Action _self)
    {
        // The delegate arrives as a parameter, so unsubscribing elsewhere between the check and
        // the call cannot make it null here.
        if(_self != null)
        {
            _self();
        }
    }

    public static void SafeInvoke<T>(this Action<T> _self, T arg0)
    {
        if (_self != null)
        {
            _self(arg0);
        }
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> _self, T1 arg0, T2 arg1)
    {
        if (_self != null)
        {
            _self(arg0, arg1);
        }
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> _self, T1 arg0, T2 arg1, T3 arg2)
    {
        if (_self != null)
        {
            _self(arg0, arg1, arg2);
        }
    }

    public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> _self, T1 arg0, T2 arg1, T3 arg2, T4 arg3)
    {
        if (_self != null)
        {
            _self(arg0, arg1, arg2, arg3);
        }
    }
}
