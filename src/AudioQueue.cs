/*
 * Holds recorded clips as byte arrays in a queue that is written to a file after every change, so
 * pending uploads survive a restart. Initialize must run first: it starts the QueuePost loop,
 * finds the BannedPopup and PostShare objects the loop depends on, and reloads any saved queue.
 * PostSound adds a clip through a coroutine that takes the queue's monitor, and QueuePost wakes
 * every QUEUEDELAY seconds to upload the head clip under the same monitor. OnApplicationPause
 * repeats the setup on resume only while _RoutineStarted is false, and QueuePost sets that flag as
 * it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class AudioQueue : Singleton<AudioQueue> {
  /// <summary>
  /// Seconds between passes of the upload loop, also waited after a failed ban check or a banned
  /// result.
  /// </summary>
  private const float QUEUEDELAY = 3f; //3

  //singelton
  protected AudioQueue() {
  }

  /// <summary>
  /// Under the persistent data path, so the file outlives the running app.
  /// </summary>
  private readonly string QUEUEPATH = Application.persistentDataPath + "/soundqueue.vx";

  private BannedPopup _BanPopup;
  private Queue _SoundQueue = new Queue();
  private PostShare _Share;
  private bool _RoutineStarted, _IsInitialized;
  private WWW _wwwPost;

  public Queue SoundQueue { get { return _SoundQueue; } }

  public void Initialize() {
    if ( Application.platform == RuntimePlatform.IPhonePlayer )
      Environment.SetEnvironmentVariable( "MONO_REFLECTION_SERIALIZER", "yes" );

    // StartCoroutine runs QueuePost until its first yield; with an empty queue that is the
    // QUEUEDELAY wait, so the lookups and LoadQueue below finish before any upload is tried.
    StartCoroutine( QueuePost() );
    _BanPopup = FindObjectOfType( typeof( BannedPopup ) ) as BannedPopup;
    _Share = FindObjectOfType( typeof( PostShare ) ) as PostShare;

    if ( File.Exists( QUEUEPATH ) )
      LoadQueue();

    _IsInitialized = true;
  }

  public void SaveQueue() {
    // FileMode.Create truncates, so each save rewrites the whole queue.
    FileStream stream = File.Open( QUEUEPATH, FileMode.Create, FileAccess.Write );
    try {
      Serialize( stream, _SoundQueue );
    } finally {
      stream.Close();
    }
    Debug.Log( "----- SAVE queue - Count: " + _SoundQueue.Count );
  }

  /// <summary>
  /// Layout is an Int32 clip count, then an Int32 length and the raw bytes for each clip. Two clips
  /// of 3 and 5 bytes give 4 + (4 + 3) + (4 + 5) = 20 bytes. Every item must be a byte array or the
  /// cast throws. The writer is flushed but not closed, so the caller keeps ownership of the
  /// stream.
  /// </summary>
  public void Serialize( Stream outputStream, Queue obj ) {
    var writer = new BinaryWriter( outputStream );
    writer.Write( obj.Count );
    foreach ( object item in obj ) {
      var bytes = (byte[])item;
      writer.Write( bytes.Length );
      writer.Write( bytes );
    }
    writer.Flush();
  }

  public void LoadQueue() {
    FileStream stream = File.Open( QUEUEPATH, FileMode.Open, FileAccess.Read );
    // Assigns a new Queue object rather than refilling the existing one.
    _SoundQueue = Deserialize( stream );
    stream.Close();
    Debug.Log( "----- LOAD queue - Count: " + _SoundQueue.Count );
  }

  /// <summary>
  /// Reads the layout Serialize writes. A file cut short inside a length ends the queue with the
  /// clips read so far; one cut short inside clip data yields a shorter array.
  /// </summary>
  public Queue Deserialize( Stream inputStream ) {
    var reader = new BinaryReader( inputStream );
    Queue queue = new Queue();
    try {
      int count = reader.ReadInt32();
      for ( int i = 0; i < count; ++i ) {
        int length = reader.ReadInt32();
        queue.Enqueue( reader.ReadBytes( length ) );
      }
    } catch ( EndOfStreamException e ) {
      Debug.LogError( e.Message );
    }
    return queue;
  }

  /// <summary>
  /// Returns at once; the clip is queued and saved only once the coroutine gets the lock.
  /// </summary>
  public void PostSound( byte[] data ) {
    StartCoroutine( QueueLockCheck( data ) );
  }

  private void OnApplicationPause( bool pauseStatus ) {
    if ( !pauseStatus && _IsInitialized ) {
      if ( !_RoutineStarted ) {
        StartCoroutine( QueuePost() );
        _BanPopup = FindObjectOfType( typeof( BannedPopup ) ) as BannedPopup;
        _Share = FindObjectOfType( typeof( PostShare ) ) as PostShare;

        if ( File.Exists( QUEUEPATH ) )
          LoadQueue();
      } else
        Debug.Log( "Queue still running" );
    }
  }

  private IEnumerator QueueLockCheck( byte[] data ) {
    // Polls for the monitor every quarter second instead of blocking the frame.
    while ( !Monitor.TryEnter( _SoundQueue ) ) {
      yield return new WaitForSeconds( 0.25f );
    }

    _SoundQueue.Enqueue( data );
    // Saved while the lock is still held, so the file matches the queue.
    SaveQueue();
    Monitor.Exit( _SoundQueue );
  }

  /// <summary>
  /// Only the head clip is sent, and a ban check runs before every upload. The clip is dequeued
  /// only after a non-empty reply without a transport error, so a failed upload is retried on a
  /// later pass.
  /// </summary>
  private IEnumerator QueuePost() {
    _RoutineStarted = true;

    while ( true ) {
      if ( _SoundQueue.Count > 0 ) {
        _RoutineStarted = true;

        Settings.IsAudioQueueFilled = true;

        // The loop waits frame by frame until IsCheckingStatus clears before reading the result.
        _BanPopup.CheckBanStatus( false );

        while ( _BanPopup.IsCheckingStatus ) {
          yield return null;
        }

        if ( _BanPopup.IsCheckFailed ) {
          Debug.LogWarning( "Ban check failed!" );
          yield return new WaitForSeconds( QUEUEDELAY );
          continue;
        }

        // A banned player loses every queued clip, the empty queue is saved, and an upload state
        // drops back to Idle.
        if ( _BanPopup.IsPlayerBanned ) {
          //clear audio queue - this player is banned - kills all audio uploads in pipeline.
          while ( !Monitor.TryEnter( _SoundQueue ) ) {
            yield return new WaitForSeconds( 0.25f );
          }

          _SoundQueue.Clear();
          SaveQueue();
          Monitor.Exit( _SoundQueue );

          if ( Settings.AppState == TheSoundAppState.Uploading ||
               Settings.AppState == TheSoundAppState.UploadingReply )
            Settings.AppState = TheSoundAppState.Idle;

          yield return new WaitForSeconds( QUEUEDELAY );
          continue;
        }

        var form = new WWWForm();
      
        form.AddField("action", "upload");
        form.AddField("uid", SystemInfo.deviceUniqueIdentifier);

        // The reply state both adds the parent id field here and picks the reply URL below.
        if ( Settings.AppState == TheSoundAppState.UploadingReply )
          form.AddField( "parentvoxxid", TheSoundApp.Instance.CurrentClipVoxxId );
        form.AddField("file", "file");
        
        // Peek leaves the clip at the head until the reply confirms it.
        var data = (byte[])_SoundQueue.Peek();

        form.AddBinaryData("file", data, "test.wav");

        if ( Settings.AppState == TheSoundAppState.UploadingReply )
          _wwwPost = new WWW( Settings.GetURLPostReply(), form );
        else
          _wwwPost = new WWW( Settings.GetURLPost(), form );

        while ( !_wwwPost.isDone ) {
          yield return null;
        }

        // A null error means the request completed; the body text then decides what happens to the
        // clip.
        if ( _wwwPost.error == null ) {
          Debug.Log( "SERVER RESPONSE : " + _wwwPost.text );
          Debug.Log( "upload done!" );

          // An empty body counts as a busy database. The clip then stays queued and is sent again
          // on a later pass.
          if ( string.IsNullOrEmpty( _wwwPost.text ) )
            TheSoundApp.Instance.ErrorDatabaseBusy();
          else if ( _wwwPost.text.Contains( "Out of tokens" ) )
            TheSoundApp.Instance.MessageRecordTokensNull();
          else
            TheSoundApp.Instance.UpdateListenAndRecordTokens( _wwwPost, 0 );
          AudioUploader.OnUploadDone( _wwwPost );

          while ( !Monitor.TryEnter( _SoundQueue ) ) {
            yield return new WaitForSeconds( 0.25f );
          }

          if ( !string.IsNullOrEmpty( _wwwPost.text ) )
            _SoundQueue.Dequeue();
          // Saved even when nothing was removed.
          SaveQueue();
          Monitor.Exit( _SoundQueue );

          Debug.LogWarning( "QUEUE count: " + _SoundQueue.Count );
        } else {
          // On a transport error the clip stays at the head and is tried again after QUEUEDELAY.
          Debug.Log( _wwwPost.error );
          AudioUploader.OnUploadFailed();
        }

        if ( Settings.AppState == TheSoundAppState.Uploading ||
             Settings.AppState == TheSoundAppState.UploadingReply ) {
          // Runs for success and failure alike, ending an upload state and showing the share
          // controls.
          Settings.AppState = TheSoundAppState.Idle;
          _Share.ActivateRecordShare( true, true, false );
        }

        _wwwPost.Dispose();
        // Cleared so IsUploading reports false between requests.
        _wwwPost = null;
      }

      // The filled flag is cleared only when a pass ends with an empty queue.
      if ( _SoundQueue.Count == 0 )
        Settings.IsAudioQueueFilled = false;

      yield return new WaitForSeconds( QUEUEDELAY );
    }
  }

  public bool IsUploading() {
    // True only while a request exists and has not finished.
    return _wwwPost != null && !_wwwPost.isDone;
  }
}
