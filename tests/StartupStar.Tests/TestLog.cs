/*
 * Collects every log message in memory, so tests can pass it wherever an IAbLog is needed and
 * inspect what was written.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;

namespace StartupStar.Tests;

/// <summary>A logger for code that requires one; it keeps the lines.</summary>
public sealed class TestLog : IAbLog
{
    public List<string> Lines { get; } = new();

    public void Debug(string message) => Lines.Add(message);
    public void Info(string message) => Lines.Add(message);
    public void Warn(string message) => Lines.Add(message);
    /// <summary>
    /// The overloads with an exception keep only the message text; Error(Exception) stores the
    /// exception's Message instead.
    /// </summary>
    public void Warn(string message, Exception exception) => Lines.Add(message);
    public void Error(string message) => Lines.Add(message);
    public void Error(Exception exception) => Lines.Add(exception.Message);
    public void Error(string message, Exception exception) => Lines.Add(message);
    public void Fatal(string message) => Lines.Add(message);
    public Task Flush() => Task.CompletedTask;
    public void Shutdown() { }
    /// <summary>
    /// Returns the live list, not a copy; Lock and Unlock do nothing, and IsUnlocked is always
    /// true.
    /// </summary>
    public List<string> FetchBufferedLogItems() => Lines;
    public void Lock() { }
    public void Unlock() { }
    public bool IsUnlocked => true;
}
