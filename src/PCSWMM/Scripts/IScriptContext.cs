/*
 * Name lookup for scripts: members of a named value, one member by name, and word resolution
 * through TryGetValue with an optional tip callback that defaults to null.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    internal interface IScriptContext
    {
        IDictionary<string, object> GetMembers(string name, object value);
        bool TryGetValue(string word, out object value, Action<string> showTipCallback = null);
        object GetMember(string name, object value, string member);
        bool UsePythonNet { get; }
    }
}
