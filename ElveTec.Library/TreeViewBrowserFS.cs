/*
 * Works out what a file operation in a TreeViewBrowser actually did to the file system, and
 * reports it per file through the Copied, Moved, Deleted and Replaced events. A Begin handler
 * records the planned mapping from each source to its destination, with directories expanded to
 * the files they hold at that moment. Watcher events that arrive afterwards are only collected.
 * The matching End handler compares those events with the plan, fills the result containers,
 * raises the events and resets all state. Each Begin discards any events gathered before it, so
 * only events between a Begin and its End are considered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.IO;
using System.Windows.Forms;
using ElveTec.WinForm;

namespace ElveTec.Library
{
  public sealed class TreeViewBrowserFS
  {
    #region Events

    public event Action<Dictionary<string, string>> Copied;

    public event Action<Dictionary<string, string>> Moved;

    public event Action<List<string>> Deleted;

    public event Action<List<string>> Replaced;

    #endregion

    #region Private Ding an sich

    /// <summary>
    /// Plan per top-level item: source path to destination path, or an empty string for a delete.
    /// </summary>
    private Dictionary<string, string> _ScheduledOperation;
    /// <summary>
    /// The same plan expanded to single files; each file found under a planned directory gets its
    /// own entry.
    /// </summary>
    private Dictionary<string, string> _ScheduledOperationFiles;
    /// <summary>
    /// For each planned directory, the files found under it at Begin time; lets one directory event
    /// stand for all of its files.
    /// </summary>
    private Dictionary<string, IEnumerable<string>> _ScheduledOperationDirectoryLookup;

    private List<RenamedEventArgs> _ActualRename;
    private List<FileSystemEventArgs> _ActualCreateDelete;

    private Dictionary<string, string> _Copied;
    private Dictionary<string, string> _Moved;
    private List<string> _Deleted;
    private List<string> _Replaced;

    #endregion

    #region Ctor

    /// <summary>
    /// Subscribes to the browser's operation and watcher events; results are reported only through
    /// this object's own events.
    /// </summary>
    public TreeViewBrowserFS(TreeViewBrowser Browser)
    {
      Browser.BeginCopy += new Action<IEnumerable<string>, string>(BeginCopy);
      Browser.BeginDelete += new Action<string>(BeginDelete);
      Browser.BeginMove += new Action<IEnumerable<string>, string>(BeginMove);
      Browser.BeginRename += new Action<string, string>(BeginRename);

      Browser.EndCopy += new Action<Dictionary<string, string>>(EndCopy);
      Browser.EndDelete += new Action(EndDelete);
      Browser.EndMove += new Action<Dictionary<string, string>>(EndMove);
      Browser.EndRename += new Action(EndRename);


      Browser.FSCreated += new Action<FileSystemEventArgs>(Browser_FSCreated);
      Browser.FSDeleted += new Action<FileSystemEventArgs>(Browser_FSDeleted);
      Browser.FSRenamed += new Action<RenamedEventArgs>(Browser_FSRenamed);

      // The containers must exist before the first watcher event arrives, because the handlers add
      // to them directly.
      NewContainers();
    }

    /// <summary>
    /// Watcher handlers only record events; they are interpreted when the operation ends.
    /// </summary>
    void Browser_FSRenamed(RenamedEventArgs e)
    {
      _ActualRename.Add(e);
    }

    void Browser_FSDeleted(FileSystemEventArgs e)
    {
      _ActualCreateDelete.Add(e);
    }

    void Browser_FSCreated(FileSystemEventArgs e)
    {
      _ActualCreateDelete.Add(e);
    }

    #endregion

    #region Beginners

    /// <summary>
    /// Each file's destination comes from a plain string replace of From with To. Example: renaming
    /// C:\a to C:\b maps C:\a\x.txt to C:\b\x.txt.
    /// </summary>
    private void BeginRename(string From, string To)
    {
      NewContainers();

      _ScheduledOperation.Add(From, To);

      if (Directory.Exists(From))
      {
        // Only files are listed, so an empty subdirectory adds no entry to the plan.
        var Files = Directory.GetFiles(From, "*", SearchOption.AllDirectories);
        _ScheduledOperationDirectoryLookup.Add(From, Files);

        foreach (var item in Files)
          _ScheduledOperationFiles.Add(item, item.Replace(From, To));
      }
      else
      {
        _ScheduledOperationFiles.Add(From, To);
      }
    }

    private void BeginDelete(string Source)
    {
      NewContainers();

      _ScheduledOperation.Add(Source, string.Empty);

      if (Directory.Exists(Source))
      {
        var Files = Directory.GetFiles(Source, "*", SearchOption.AllDirectories);
        _ScheduledOperationDirectoryLookup.Add(Source, Files);

        foreach (var item in Files)
          _ScheduledOperationFiles.Add(item, string.Empty);
      }
      else
      {
        _ScheduledOperationFiles.Add(Source, string.Empty);
      }
    }

    private void BeginCopy(IEnumerable<string> Sources, string Destination)
    {
      BeginMove(Sources, Destination);
    }

    /// <summary>
    /// A source that appears twice in Sources makes Dictionary.Add throw ArgumentException.
    /// </summary>
    private void BeginMove(IEnumerable<string> Sources, string Destination)
    {
      NewContainers();

      foreach (var Source in Sources)
      {
        // For a directory path without a trailing separator this yields the last segment, e.g.
        // C:\a\b gives b.
        var FileName = Path.GetFileName(Source);
        _ScheduledOperation.Add(Source, Path.Combine(Destination, FileName));

        if (Directory.Exists(Source))
        {
          var Files = Directory.GetFiles(Source, "*", SearchOption.AllDirectories);
          _ScheduledOperationDirectoryLookup.Add(Source, Files);

          // Files keep their path below the source's planned destination. Example: source C:\a\b
          // with destination D:\d maps C:\a\b\x.txt to D:\d\b\x.txt.
          foreach (var item in Files)
            _ScheduledOperationFiles.Add(item, Path.Combine(_ScheduledOperation[Source], item.Substring(Source.Length + 1)));
        }
        else
        {
          _ScheduledOperationFiles.Add(Source, Path.Combine(Destination, FileName));
        }
      }
    }

    /// <summary>
    /// Replaces every container with a new one rather than clearing it, so collections already
    /// handed to event receivers keep their contents.
    /// </summary>
    private void NewContainers()
    {
      _Moved = new Dictionary<string, string>();
      _Copied = new Dictionary<string, string>();
      _Deleted = new List<string>();
      _Replaced = new List<string>();

      _ActualRename = new List<RenamedEventArgs>();
      _ActualCreateDelete = new List<FileSystemEventArgs>();


      _ScheduledOperation = new Dictionary<string, string>();
      _ScheduledOperationFiles = new Dictionary<string, string>();
      _ScheduledOperationDirectoryLookup = new Dictionary<string, IEnumerable<string>>();
    }

    #endregion

    #region Enders

    /// <summary>
    /// Only renames of planned sources count; other renames are ignored. A planned directory rename
    /// is reported as one move per file, using the destinations worked out at Begin.
    /// </summary>
    private void EndRename()
    {
      foreach (var item in _ActualRename)
      {
        if (_ScheduledOperation.ContainsKey(item.OldFullPath))
        {
          if (_ScheduledOperation[item.OldFullPath] == item.FullPath)
          {
            if (_ScheduledOperationDirectoryLookup.ContainsKey(item.OldFullPath))
            {
              foreach (var DirFile in _ScheduledOperationDirectoryLookup[item.OldFullPath])
                _Moved.Add(DirFile, _ScheduledOperationFiles[DirFile]);
            }
            else
              _Moved.Add(item.OldFullPath, item.FullPath);
          }
          else
            throw new Exception();
        }
      }

      RaiseMoved();
      NewContainers();
    }

    private void EndDelete()
    {
      // Create and delete events both count here when their path is a planned top-level item or a
      // planned file.
      foreach (var item in _ActualCreateDelete)
      {
        if (_ScheduledOperation.ContainsKey(item.FullPath) || _ScheduledOperationFiles.ContainsKey(item.FullPath))
          _Deleted.Add(item.FullPath);
      }

      RaiseDeleted();
      NewContainers();
    }

    private void EndMove(Dictionary<string, string> Renamed)
    {
      if (Renamed != null)
      {
        // Destinations are corrected first so that the reverse lookups built below use the paths
        // actually written.
        ProcessRenamed(Renamed);
      }

      var ScheduledReversed = _ScheduledOperation.ToDictionary(x => x.Value, x => x.Key);
      var ScheduledFilesReversed = _ScheduledOperationFiles.ToDictionary(x => x.Value, x => x.Key);

      List<string> Ignore = new List<string>();

      // Newest events first.
      var reversed = new List<FileSystemEventArgs>(_ActualCreateDelete);
      reversed.Reverse();
      foreach (var ActualEvent in reversed)
      {
        string Dir;

        // A created directory at a planned destination counts as moving every file of its source
        // directory; the source goes into Ignore so that its own deletion is not reported as a
        // delete.
        if (ActualEvent.ChangeType == WatcherChangeTypes.Created && ScheduledReversed.ContainsKey(ActualEvent.FullPath) && Directory.Exists(ActualEvent.FullPath))
        {
          Dir = ScheduledReversed[ActualEvent.FullPath];
          Ignore.Add(Dir);

          foreach (var DirFile in _ScheduledOperationDirectoryLookup[Dir])
          {
            _Moved[DirFile] = _ScheduledOperationFiles[DirFile];
          }
        }

        else if (ActualEvent.ChangeType == WatcherChangeTypes.Deleted && ScheduledFilesReversed.ContainsKey(ActualEvent.FullPath))
        {
          _Replaced.Add(ActualEvent.FullPath);
        }
        else if (ActualEvent.ChangeType == WatcherChangeTypes.Created && ScheduledFilesReversed.ContainsKey(ActualEvent.FullPath))
        {
          // The created directory may already have accounted for this file.
          _Moved[ScheduledFilesReversed[ActualEvent.FullPath]] = ActualEvent.FullPath;
        }
      }

      // The second pass keeps only deletions not explained above: a planned source file that was
      // not moved, or a planned directory, which is then reported as all of its files.
      foreach (var ActualEvent in reversed)
      {
        if (ActualEvent.ChangeType == WatcherChangeTypes.Deleted
        && !Ignore.Contains(ActualEvent.FullPath)
        && !_Replaced.Contains(ActualEvent.FullPath)
        && !_Moved.ContainsKey(ActualEvent.FullPath))
        {
          if (_ScheduledOperationFiles.ContainsKey(ActualEvent.FullPath))
            _Deleted.Add(ActualEvent.FullPath);
          else if (_ScheduledOperation.ContainsKey(ActualEvent.FullPath))
          {
            foreach (var DirFile in _ScheduledOperationDirectoryLookup[ActualEvent.FullPath])
            {
              _Deleted.Add(DirFile);
            }
          }
        }
      }

      // All results are raised first, and the state is reset only after every receiver has been
      // called.
      RaiseDeleted();
      RaiseReplaced();
      RaiseMoved();
      NewContainers();
    }

    private void EndCopy(Dictionary<string, string> Renamed)
    {
      if (Renamed != null)
      {
        ProcessRenamed(Renamed);
      }

      var ScheduledFilesReversed = _ScheduledOperationFiles.ToDictionary(x => x.Value, x => x.Key);

      // Events are read in arrival order; a deletion at a planned destination is reported as a
      // delete here, not as a replace as in EndMove.
      foreach (var ActualEvent in _ActualCreateDelete)
      {
        if (ActualEvent.ChangeType == WatcherChangeTypes.Deleted && ScheduledFilesReversed.ContainsKey(ActualEvent.FullPath))
        {
          _Deleted.Add(ActualEvent.FullPath);
        }
        else if (ActualEvent.ChangeType == WatcherChangeTypes.Created && ScheduledFilesReversed.ContainsKey(ActualEvent.FullPath))
        {
          // A second create event for the same destination makes Add throw ArgumentException.
          _Copied.Add(ScheduledFilesReversed[ActualEvent.FullPath], ActualEvent.FullPath);
        }
      }

      RaiseDeleted();
      RaiseCopied();
      NewContainers();
    }

    /// <summary>
    /// Renamed maps a planned destination to the path really used. A top-level match also rewrites
    /// the destination of each file under it, e.g. planned D:\d\b becoming D:\d\b2 turns
    /// D:\d\b\x.txt into D:\d\b2\x.txt. The reverse lookups are built before the loop, so keys are
    /// matched against the destinations as planned.
    /// </summary>
    private void ProcessRenamed(Dictionary<string, string> Renamed)
    {
      var ScheduledReversed = _ScheduledOperation.ToDictionary(x => x.Value, x => x.Key);
      var ScheduledFilesReversed = _ScheduledOperationFiles.ToDictionary(x => x.Value, x => x.Key);

      foreach (var item in Renamed)
      {
        if (ScheduledReversed.ContainsKey(item.Key))
        {
          var ScheduledKey = ScheduledReversed[item.Key];

          _ScheduledOperation[ScheduledKey] = item.Value;

          if (_ScheduledOperationDirectoryLookup.ContainsKey(ScheduledKey))
          {
            foreach (var SrcFile in _ScheduledOperationDirectoryLookup[ScheduledKey])
            {
              _ScheduledOperationFiles[SrcFile] = _ScheduledOperationFiles[SrcFile].Replace(item.Key, item.Value);
            }
          }
          else
          {
            _ScheduledOperationFiles[ScheduledKey] = _ScheduledOperationFiles[ScheduledKey].Replace(item.Key,item.Value);
          }
        }
        else if (ScheduledFilesReversed.ContainsKey(item.Key))
        {
          var ScheduledKey = ScheduledFilesReversed[item.Key];

          _ScheduledOperationFiles[ScheduledKey] = _ScheduledOperationFiles[ScheduledKey].Replace(item.Key, item.Value);
        }
      }
    }

    #endregion

    #region Raise

    /// <summary>
    /// Each Raise method fires only when there is a subscriber and at least one entry, and passes
    /// the container itself rather than a copy.
    /// </summary>
    private void RaiseMoved()
    {
      if (Moved != null && _Moved.Count > 0)
        Moved(_Moved);
    }

    private void RaiseCopied()
    {
      if (Copied != null && _Copied.Count > 0)
        Copied(_Copied);
    }

    private void RaiseDeleted()
    {
      if (Deleted != null && _Deleted.Count > 0)
        Deleted(_Deleted);
    }

    private void RaiseReplaced()
    {
      if (Replaced != null && _Replaced.Count > 0)
        Replaced(_Replaced);
    }

    #endregion
  }
}
