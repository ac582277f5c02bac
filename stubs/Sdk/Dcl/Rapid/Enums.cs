// Stand-in for the SDK's Dcl.Rapid enumerations (symbol kinds, search modes, text edit modes, states).
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Symbol kinds. Data and Pers are storage kinds set on a RapidData before it is written;
    /// PersRef is a PERS as seen from a task by a Locally search.
    /// </summary>
    public enum SymbolType
    {
        RapidModule,
        DataDeclaration,
        Data,
        Pers,
        PersRef
    }

    /// <summary>
    /// How RapidDataBrowser.GetRapidData selects data (see RapidDataBrowser for each rule).
    /// </summary>
    public enum SymbolSearchMethod
    {
        Direct,
        TaskModule,
        InModuleDeclaration,
        StartsWith,
        Locally
    }

    /// <summary>
    /// Output selection of Rapid.SearchSymbolsAndGetProperties.
    /// </summary>
    public enum SymbolSearchOutput
    {
        All
    }

    /// <summary>
    /// Result of Rapid.IsValidIdentifier.
    /// </summary>
    public enum ValidIdentifierResult
    {
        Valid,
        EmptyString,
        InvalidCharacter,
        TooManyCharacters
    }

    /// <summary>
    /// RAPID execution status of the controller: Running while any task runs.
    /// </summary>
    public enum ExecutionStatus
    {
        Running,
        Stopped
    }

    /// <summary>
    /// Execution state of one task.
    /// </summary>
    public enum ExecutionState
    {
        Running,
        Stopped
    }

    /// <summary>
    /// Task type (SYS.cfg).
    /// </summary>
    public enum TaskType
    {
        Normal,
        Static,
        SemiStatic
    }

    /// <summary>
    /// Attributes for a new module; the only value used is 0 (a program module without attributes).
    /// </summary>
    [Flags]
    public enum ModuleAttributeType
    {
    }

    /// <summary>
    /// Module kind. Normal, Program and ProgramModule all name a program module.
    /// </summary>
    public enum ModuleType
    {
        ProgramModule = 0,
        Normal = 0,
        Program = 0,
        SystemModule = 1
    }

    /// <summary>
    /// Module.SetText modes: FullRows replaces whole rows (text "" deletes them), Insert inserts the
    /// text as rows before the start row.
    /// </summary>
    public enum ReplaceMode
    {
        FullRows,
        Insert
    }

    /// <summary>
    /// Module.SetText query mode: Force edits without asking (the stand-in never asks).
    /// </summary>
    public enum QueryMode
    {
        Force
    }
}
