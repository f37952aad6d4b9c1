/*
 * Stand-in for the CMS host's content model (EPiServer.Core), which no registry serves here: content
 * references, pages, the content-created event arguments, the language selector and the two errors
 * that loading content throws. Only the members that the add-on and the example site use.
 */
using System;
using System.Globalization;

namespace EPiServer.Core
{
    public class ContentReference
    {
        public ContentReference(int id)
        {
            ID = id;
        }

        public int ID { get; }

        public static ContentReference RootPage { get; } = new ContentReference(1);

        public static ContentReference WasteBasket { get; } = new ContentReference(2);

        /// <summary>The page that the site's root URL serves; the host sets it.</summary>
        public static ContentReference StartPage { get; set; }
    }

    public interface IContent
    {
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        string Name { get; set; }
    }

    public class PageData : IContent
    {
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; }
        public Guid ContentGuid { get; set; }
        public string Name { get; set; }
        public CultureInfo Language { get; set; }

        internal PageData InLanguage(CultureInfo language)
        {
            var copy = (PageData)MemberwiseClone();
            copy.Language = language;
            return copy;
        }
    }

    public class ContentEventArgs : EventArgs
    {
        public ContentEventArgs(IContent content)
        {
            Content = content;
        }

        public IContent Content { get; }

        public ContentReference ContentLink => Content.ContentLink;
    }

    /// <summary>Pages of the current request's language, falling back to the master language.</summary>
    public class LanguageSelector
    {
        public static LanguageSelector AutoDetect(bool enableMasterLanguageFallback)
        {
            return new LanguageSelector();
        }
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(string message) : base(message)
        {
        }
    }

    public class TypeMismatchException : Exception
    {
        public TypeMismatchException(string message) : base(message)
        {
        }
    }
}
