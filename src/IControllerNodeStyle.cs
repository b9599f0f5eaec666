/*
 * Contracts for how a controller is shown in the organizer tree. IControllerNodeStyle supplies
 * catalog and display text, an image and offline, online and default style Guids, and
 * IControllerNodeStyleProvider finds a style by product name or lists all of them.
 */
namespace SELDALOR.Vsx
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Single node style for Organizer Tree nodes
    /// </summary>
    public interface IControllerNodeStyle
    {
        string Catalog { get; }
        string Category { get; }
        string Name { get; }
        string Description { get; }
        Image Image { get; }
        Guid OfflineStyle { get; }
        Guid OnlineStyle { get; }
        Guid DefaultStyle { get; }
    }

    public interface IControllerNodeStyleProvider
    { 
        IControllerNodeStyle GetNodeStyle(string productName);        
        System.Collections.Generic.IEnumerable<IControllerNodeStyle> GetNodeStyles();
    }
}
