/*
 * Start and Stop return bool; ScanIterationHandler is a set-only Action.
 */
using System;

namespace CALVIVAN.Application.Models
{
    public interface IScanTimer
    {
        bool Start();
        bool Stop();
        bool ScanActive { get; }
        Action ScanIterationHandler { set; }
    }
}
