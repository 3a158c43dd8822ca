/*
 * Keeps a weak-reference list of ILocalizable objects and, once Initialize has hooked
 * DesktopLocalization.LanguageChanged, calls RefreshLocalization on each live one whenever the
 * language changes. Register and Unregister add and remove entries, and RefreshAll drops entries
 * whose refresh threw. Every method and ComponentCount prune entries whose targets were collected.
 * All list access goes through one lock. The list does not keep registered objects alive, so
 * callers must hold their own references.
 */
using System;
using System.Collections.Generic;

namespace GameLauncher.Localization;

/// <summary>
/// Manages localization refresh for windows and controls
/// </summary>
public static class LocalizationManager
{
    /// <summary>
    /// Weak references let a registered window be collected without unregistering; dead entries are
    /// removed lazily on later calls.
    /// </summary>
    private static readonly List<WeakReference<ILocalizable>> _components = new();
    private static readonly object _lock = new();
    private static bool _isInitialized = false;

    /// <summary>
    /// Initialize the localization manager - subscribes to language change events
    /// </summary>
    public static void Initialize()
    {
        // Unlocked fast path; the repeated check inside the lock stops two racing callers from
        // both subscribing, which would refresh every component twice per change.
        if (_isInitialized) return;
        
        lock (_lock)
        {
            if (_isInitialized) return;
            
            DesktopLocalization.LanguageChanged += OnLanguageChanged;
            _isInitialized = true;
            System.Console.WriteLine($"[LocalizationManager] Initialized and subscribed to language changes");
        }
    }

    /// <summary>
    /// Register a component for localization updates
    /// </summary>
    public static void Register(ILocalizable component)
    {
        // Null is ignored. Duplicates are not checked, so registering one object twice makes it
        // refresh twice per change.
        if (component == null) return;
        
        lock (_lock)
        {
            // Remove dead references
            _components.RemoveAll(wr => !wr.TryGetTarget(out _));
            
            _components.Add(new WeakReference<ILocalizable>(component));
            System.Console.WriteLine($"[LocalizationManager] Registered: {component.GetType().Name} (Total: {_components.Count})");
        }
    }

    /// <summary>
    /// Unregister a component from localization updates
    /// </summary>
    public static void Unregister(ILocalizable component)
    {
        if (component == null) return;
        
        lock (_lock)
        {
            // Removes every entry pointing at this exact instance, compared by reference rather
            // than Equals, along with any dead entries.
            _components.RemoveAll(wr => 
            {
                if (!wr.TryGetTarget(out var target))
                    return true;
                return ReferenceEquals(target, component);
            });
            
            System.Console.WriteLine($"[LocalizationManager] Unregistered: {component.GetType().Name} (Total: {_components.Count})");
        }
    }

    /// <summary>
    /// Refresh all registered components
    /// </summary>
    public static void RefreshAll()
    {
        lock (_lock)
        {
            var activeReferences = new List<WeakReference<ILocalizable>>();
            int refreshedCount = 0;
            
            // The lock is re-entrant for the same thread, so a RefreshLocalization that calls
            // Register or Unregister would otherwise change the list while it is being enumerated.
            var snapshot = _components.ToArray();
            foreach (var weakRef in snapshot)
            {
                if (weakRef.TryGetTarget(out var component))
                {
                    try
                    {
                        component.RefreshLocalization();
                        activeReferences.Add(weakRef);
                        refreshedCount++;
                    }
                    catch (Exception ex)
                    {
                        // One failing component does not stop the rest. Because it is left out of
                        // activeReferences, it is removed below and gets no further refreshes
                        // unless registered again.
                        System.Console.WriteLine($"[LocalizationManager] Error refreshing {component.GetType().Name}: {ex.Message}");
                    }
                }
            }
            
            // Drop dead or failed references; ones registered during the refresh are kept
            _components.RemoveAll(wr => Array.IndexOf(snapshot, wr) >= 0 && !activeReferences.Contains(wr));
            
            System.Console.WriteLine($"[LocalizationManager] Refreshed {refreshedCount} components");
        }
    }

    private static void OnLanguageChanged(object? sender, EventArgs e)
    {
        System.Console.WriteLine($"[LocalizationManager] Language changed to: {DesktopLocalization.CurrentLanguage}");
        RefreshAll();
    }

    /// <summary>
    /// Get count of registered components
    /// </summary>
    public static int ComponentCount
    {
        get
        {
            lock (_lock)
            {
                // Pruning first makes the count cover live targets only: three registered with one
                // collected returns 2.
                _components.RemoveAll(wr => !wr.TryGetTarget(out _));
                return _components.Count;
            }
        }
    }
}
