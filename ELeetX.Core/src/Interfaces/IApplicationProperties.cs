/*
 * Contract exposing one read-only string, DataPath, supplied by implementers.
 */
using System;


namespace ELeetX.Core.Interfaces
{
    public interface IApplicationProperties
    {
        String DataPath { get; }
    }
}
