using System;
using UnityEngine;

namespace Rebar.Util {

/// A minimal content getter delegate that pretty much just stores incoming
/// information, and allows you to cancel the content getter. It also lets you
/// add events, this means you don't need to extend it for customized behavior
/// unless another object is passed the delegate, or the delegate is used to
/// set other objects.
/// @remark events from multiple assemblies can't be used in AOT architectures
public class GetContentSimpleDelegate : IGetContentDelegate
{
    public class RetrievalEventArgs : EventArgs
    {
        public readonly GetContentSimpleDelegate Downloader;

        public RetrievalEventArgs(GetContentSimpleDelegate downloader)
        {
            this.Downloader = downloader;
        }
    }
    
    /// The name of the notification that will be fired as a last resort for code
    /// that doesn't receive some other type of event
    /// @see RetrievalEventArgs
    public const string ContentRetrievedNotification = "GetContentRetrieved";
    
    /// The name of the notification that will be fired as a last resort for code
    /// that doesn't receive some other type of event
    /// @see RetrievalEventArgs
    public const string ContentNotRetrievedNotification = "GetContentNotRetrieved";
    
    /// Invoked when a non-zero-length bundle has been downloaded
    public event EventHandler<RetrievalEventArgs> OnContentRetrieved;

    /// Invoked when the download returns null or an error occurs
    public event EventHandler<RetrievalEventArgs> OnContentNotRetrieved;

    /// Invoked whenever new progress information is available
    public event EventHandler<RetrievalEventArgs> OnProgress;

    /// when the download completes, this property holds the return value
    /// @remark this will only have valid data when ContentRetrieved is actually
    /// triggered
    public AssetBundle DownloadedBundle {get; private set;}
    
    /// when the download completes, this property holds the return value
    /// @remark this will only have valid data when ContentRetrieved is actually
    /// triggered
    public RemoteContentToken Token {get; private set;}
    
    /// when the download completes, this property can hold an error message
    /// @remark this will only have valid data when ContentNotRetrieved is
    /// actually triggered
    public string Error {get; private set;}
    
    /// Always has valid data in the download loop
    /// @remark in downloads with a zero length, this will immediately be set
    /// to 1
    public float PercentComplete {get; private set;}
    
    /// when knownm contains the download's total size, in bytes
    public int TotalSizeInBytes {get; private set;}
    
    /// When true, indicates that the receiver is no longer interested in
    /// content information from the download operation
    public bool Canceled {get; private set;}
    
    /// stops receiving notifications about a content getter
    public void Cancel()
    {
        Canceled = true;
    }
    
    /// Keeps the download going until it is canceled
    public virtual bool ShouldContinue(float timeSinceLastUpdate)
    {
        return !Canceled;
    }
    
    /// default implementation just posts to the default notification center,
    /// and sets event-related variables for easy handling
    public virtual void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
    {
        DownloadedBundle = bundle;
        Token = cacheToken;
        OnContentEvent(OnContentRetrieved, ContentRetrievedNotification);
    }
    
    /// the default implementation sets the error member and posts a notification
    public virtual void ContentNotRetrieved(string error)
    {
        Error = error;
        OnContentEvent(OnContentNotRetrieved, ContentNotRetrievedNotification);
    }
    
    /// the default implementation stores progress, size and 0-length information
    public virtual void Progress(float percent, int totalSizeInBytes)
    {
        PercentComplete = percent;
        TotalSizeInBytes = totalSizeInBytes;
        OnContentEvent(OnProgress, null);
    }

    private void OnContentEvent(EventHandler<RetrievalEventArgs> callback, string notificationName)
    {
        if (callback != null)
            callback(this, new RetrievalEventArgs(this));
        if (notificationName != null)
        {
            // releases all event subscribers once the download has finished
            OnContentRetrieved = null;
            OnContentNotRetrieved = null;
            OnProgress = null;
            NotificationCenter.DefaultCenter.PostNotification(notificationName, this);
        }
    }
}

}
