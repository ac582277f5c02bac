using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// Parses a module file and brings out a list of its names of procedures
  /// </summary>
  internal sealed class ProcedureParser : IDisposable
  {
    /// <summary>
    /// This is a single fixed path: on WinCE every call copies into and then deletes this one file.
    /// </summary>
    const string FpTempFileName = "/temp/gapmodule.tmp";
    static object _SyncRoot = new object ();

    static int _Count = 0;

    Controllers.Controller _controller;
    Regex _procRegex;

    static volatile ProcedureParser _Instance;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <returns></returns>
    public static ProcedureParser CreateInstance ()
    {

      lock ( _SyncRoot )
      {
        if ( _Count == 0 )
        {
          _Instance = new ProcedureParser ();
          _Count = 0;
        }
        ++_Count;
        return _Instance;
      }
    }

    ProcedureParser ()
    {
      _controller = new Controllers.Controller ();
      // Matches only parameterless PROC headers at the start of a line, ignoring case. "PROC
      // main()" matches, while "PROC move(num x)" and FUNC or TRAP headers do not.
      _procRegex = new Regex (
          @"^\s*PROC\s+(?<proc>\w+)\s*\(\)\s*",
          RegexOptions.IgnoreCase |
          RegexOptions.Multiline |
          RegexOptions.ExplicitCapture |
          RegexOptions.Compiled
      );
    }
    /// <summary>
    /// Destructor
    /// </summary>
    ~ProcedureParser ()
    {
      Dispose ( false ); // not disposing of disposable objects
    }
    /// <summary>
    /// Implemenation of IDisposable.Dispose
    /// </summary>
    public void Dispose ()
    {
      Dispose ( true ); // dispose of  disposable objects
      // A disposed instance is not counted down again by its finalizer.
      GC.SuppressFinalize ( this );
    }

    /// <summary>
    /// The finalizer of an instance never disposed also decrements the shared count.
    /// </summary>
    void Dispose ( bool disposing )
    {
      try
      {
        lock ( _SyncRoot )
        {
          if ( --_Count <= 0 )
          {
            _Count = 0;
            if ( _controller != null )
            {
              _controller.Dispose ();
              _controller = null;
            }
          }
        }
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.TraceHandledSystemExceptions ( this, "Dispose", e );
      }
    }

    /// <summary>
    /// Collects and sorting all routine names of a specified Rapid module
    /// </summary>
    /// <param name="moduleFileName">The module, including its path and file ending (m or sys)</param>
    /// <param name="rapidFilePath">That the module filename is in RAPID path format</param>
    /// <returns>
    /// A array of routine names.
    /// The array can be empty.
    /// </returns>
    public List<string> GetProcedureNames ( string moduleFileName, bool rapidFilePath )
    {
      List<string> gapProcs = new List<string> ();
      string fp = string.Empty;
      try
      {
        if ( rapidFilePath )
        {
          moduleFileName = FileUtilities.Instance.ConvertRapidFilePathToControllerFilePath ( moduleFileName );
        }
        // If CE then use, get file and copy it to temp directory.
        if ( Environment.OSVersion.Platform == PlatformID.WinCE )
        {
          fp = FpTempFileName;
          if ( !_controller.FileSystem.Exists ( moduleFileName ) )
          {
            return gapProcs;
          }
          _controller.FileSystem.GetFile ( moduleFileName, fp );
        }
        // No, we are in a desktop or pcsdk.. user the module
        else
        {
          // if file exist
          fp = moduleFileName;
          if ( !File.Exists ( fp ) )
          {
            return gapProcs;
          }
        }

        string fileContent = string.Empty;
        StreamReader sr = new StreamReader ( File.OpenRead ( fp ) );
        try
        {
          fileContent = sr.ReadToEnd ();
        }
        finally
        {
          if ( sr != null )
          {
            sr.Dispose ();
          }
        }

        string procName = string.Empty;
        foreach ( Match match in _procRegex.Matches ( fileContent ) )
        {
          procName = match.Groups["proc"].Value;
          gapProcs.Add ( procName );
        }
      }
      catch ( System.Exception e )
      {
        ExceptionHelp.TraceHandledSystemExceptions ( this, "FindProcInModule", e );
      }
      finally
      {
        // Also runs after an early return or an error, so the temp file does not linger.
        if ( Environment.OSVersion.Platform == PlatformID.WinCE )
        {
          if ( File.Exists ( FpTempFileName ) )
          {
            File.Delete ( FpTempFileName );
          }
        }
      }

      return gapProcs;
    }
  }
}
