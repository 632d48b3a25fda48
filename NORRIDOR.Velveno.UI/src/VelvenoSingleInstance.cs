/*
 * Creates or opens a named mutex in the Global namespace to tell whether this is the first process
 * using that name.
 */
using System;
using System.Threading;

namespace NORRIDOR.Velveno.UI;

internal sealed class VelvenoSingleInstance : IDisposable
{
    internal const string Name = @"Global\NORRIDOR.NET.VELVENO.Application";
    private readonly Mutex mutex;
    public bool IsFirstInstance { get; }
    internal VelvenoSingleInstance(string name = Name)
    {
        mutex = new Mutex(false, name, out bool created);
        IsFirstInstance = created;
        // Later instances release their handle immediately.
        if (!created) mutex.Dispose();
    }
    public void Dispose() { if (IsFirstInstance) mutex.Dispose(); }
}
