/*
 * Holds a thread-safe bag of FileMonitor objects and exposes Start, which takes a CORS flag,
 * message hub, settings, named folders, custom event, running-state callback, listen IP and port,
 * plus StopAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using AngleSharp.Media.Dom;
using bosxixi.Toolkit14;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.Graphics.Canvas;
using MoviesFinder;
using MoviesFinder.Models;
using WhisperUI;
namespace WhisperUI;

public class HTTP
{
    public async Task StopAsync()
    {
    }

    private ConcurrentBag<FileMonitor> fileMonitors = new ConcurrentBag<FileMonitor>();

    public void Start(bool UseCors, IMessageHub _messageHub, ISMSAppSettings appSettings,
        Dictionary<string, string> Folders, ICustomEvent CustomEvent, Action<bool> IsRunnning, string ListenIP,
        string Port)
    {
    }
}
