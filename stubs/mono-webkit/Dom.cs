// Stand-in for Mono's WebKit browser engine: the DOM that System.Windows.Forms' HtmlDocument and
// HtmlElement reach through Mono.WebBrowser's interfaces, kept in an AngleSharp document. Members
// that DTAUSmacher never reaches throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using AngleSharp.Html.Dom;
using Mono.WebBrowser.DOM;
using Dom = AngleSharp.Dom;

namespace Mono.WebKit
{
#pragma warning disable 67
	/// <summary>
	/// One AngleSharp node, with the handlers that the program attached to it.
	/// </summary>
	public class Node : INode
	{
		internal Document owner;
		internal Dom.INode node;
		private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

		internal Node(Document owner, Dom.INode node)
		{
			this.owner = owner;
			this.node = node;
		}

		/// <summary>
		/// Whether the program attached a click handler, so that the page shows it as a control.
		/// </summary>
		internal bool Clickable
		{
			get { return Click != null || handlers.ContainsKey("onclick"); }
		}

		/// <summary>
		/// Raises what a user's click raises: the Click event and an attached onclick handler.
		/// </summary>
		internal void OnClick()
		{
			if (Click != null) {
				Click(this, new NodeEventArgs(this));
			}
			FireEvent("onclick");
		}

		public void FireEvent(string eventName)
		{
			Delegate handler;
			if (handlers.TryGetValue(eventName, out handler)) {
				handler.DynamicInvoke(this, EventArgs.Empty);
			}
		}

		public void AttachEventHandler(string eventName, EventHandler handler)
		{
			AttachEventHandler(eventName, (Delegate)handler);
		}

		public void DetachEventHandler(string eventName, EventHandler handler)
		{
			DetachEventHandler(eventName, (Delegate)handler);
		}

		public void AttachEventHandler(string eventName, Delegate handler)
		{
			Delegate old;
			handlers.TryGetValue(eventName, out old);
			handlers[eventName] = Delegate.Combine(old, handler);
		}

		public void DetachEventHandler(string eventName, Delegate handler)
		{
			Delegate old;
			if (handlers.TryGetValue(eventName, out old)) {
				handlers[eventName] = Delegate.Remove(old, handler);
			}
		}

		public INode AppendChild(INode child)
		{
			node.AppendChild(((Node)child).node);
			owner.Changed();
			return child;
		}

		public INode FirstChild { get { return owner.Wrap(node.FirstChild); } }
		public INode LastChild { get { return owner.Wrap(node.LastChild); } }
		public INode Parent { get { return owner.Wrap(node.Parent); } }
		public INode Next { get { return owner.Wrap(node.NextSibling); } }
		public INode Previous { get { return owner.Wrap(node.PreviousSibling); } }
		public IDocument Owner { get { return owner; } }
		public string LocalName { get { return node.NodeName.ToLowerInvariant(); } }
		public string Value { get { return node.NodeValue; } set { node.NodeValue = value; owner.Changed(); } }
		public NodeType Type { get { return node is Dom.IElement ? NodeType.Element : node is Dom.IDocument ? NodeType.Document : NodeType.Text; } }

		public INode InsertBefore(INode newChild, INode refChild) { throw new NotSupportedException(); }
		public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotSupportedException(); }
		public INode RemoveChild(INode child) { throw new NotSupportedException(); }
		public IAttributeCollection Attributes { get { throw new NotSupportedException(); } }
		public INodeList ChildNodes { get { throw new NotSupportedException(); } }
		public IntPtr AccessibleObject { get { throw new NotSupportedException(); } }

		/// <summary>
		/// Of these events, only Click is ever raised, from OnClick. The others never fire in this
		/// stub, unlike a real browser engine, which raises them on the user's mouse, key and focus
		/// input.
		/// </summary>
		public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
	}

	public class Element : Node, IElement
	{
		internal Element(Document owner, Dom.INode node) : base(owner, node)
		{
		}

		private Dom.IElement element
		{
			get { return (Dom.IElement)node; }
		}

		public IElement AppendChild(IElement child)
		{
			return (IElement)AppendChild((INode)child);
		}

		public bool HasAttribute(string name) { return element.HasAttribute(name); }

		/// <summary>
		/// As in Internet Explorer, a missing attribute reads as an empty string.
		/// </summary>
		public string GetAttribute(string name)
		{
			return element.GetAttribute(name) ?? "";
		}

		public void SetAttribute(string name, string value)
		{
			element.SetAttribute(name, value);
			owner.Changed();
		}

		public IElementCollection GetElementsByTagName(string tag)
		{
			return owner.List(element.GetElementsByTagName(tag));
		}

		public string InnerText { get { return node.TextContent; } set { node.TextContent = value; owner.Changed(); } }
		public string InnerHTML { get { return element.InnerHtml; } set { element.InnerHtml = value; owner.Changed(); } }
		public string OuterHTML { get { return element.OuterHtml; } set { throw new NotSupportedException(); } }
		public string Style { get { return GetAttribute("style"); } set { SetAttribute("style", value); } }
		public string TagName { get { return element.TagName; } }
		public IElementCollection Children { get { return owner.List(element.Children); } }
		public IElementCollection All { get { return owner.List(element.QuerySelectorAll("*")); } }

		public void Blur() { throw new NotSupportedException(); }
		public void Focus() { throw new NotSupportedException(); }
		public void ScrollIntoView(bool alignWithTop) { throw new NotSupportedException(); }
		public int ClientWidth { get { throw new NotSupportedException(); } }
		public int ClientHeight { get { throw new NotSupportedException(); } }
		public int ScrollHeight { get { throw new NotSupportedException(); } }
		public int ScrollWidth { get { throw new NotSupportedException(); } }
		public int ScrollLeft { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public int ScrollTop { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public int OffsetHeight { get { throw new NotSupportedException(); } }
		public int OffsetWidth { get { throw new NotSupportedException(); } }
		public int OffsetLeft { get { throw new NotSupportedException(); } }
		public int OffsetTop { get { throw new NotSupportedException(); } }
		public IElement OffsetParent { get { throw new NotSupportedException(); } }
		public string OuterText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public int TabIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public bool Disabled { get { return HasAttribute("disabled"); } set { throw new NotSupportedException(); } }
		public Stream ContentStream { get { throw new NotSupportedException(); } }
	}

	public class ElementList : List<Element>, IElementCollection
	{
		IElement IElementCollection.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
		INode INodeList.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
	}

	/// <summary>
	/// The browser's one document: a page load swaps the AngleSharp document inside it, so that a
	/// System.Windows.Forms.HtmlDocument kept across a link click sees the new page.
	/// </summary>
	public class Document : Node, IDocument
	{
		private readonly WebBrowser browser;
		private ConditionalWeakTable<Dom.INode, Element> nodes = new ConditionalWeakTable<Dom.INode, Element>();
		private string url;

		internal Document(WebBrowser browser) : base(null, null)
		{
			this.browser = browser;
			owner = this;
		}

		internal IHtmlDocument Dom
		{
			get { return (IHtmlDocument)node; }
		}

		internal void Load(IHtmlDocument dom, string url)
		{
			node = dom;
			this.url = url;
			nodes = new ConditionalWeakTable<Dom.INode, Element>();
		}

		internal void Changed()
		{
			browser.Changed();
		}

		/// <summary>
		/// The one Element for an AngleSharp node, so that its handlers stay with it.
		/// </summary>
		internal Element Wrap(Dom.INode n)
		{
			return n == null ? null : nodes.GetValue(n, key => new Element(this, key));
		}

		internal ElementList List(IEnumerable<Dom.IElement> elements)
		{
			ElementList list = new ElementList();
			foreach (Dom.IElement e in elements) {
				list.Add(Wrap(e));
			}
			return list;
		}

		public IElement GetElementById(string id) { return Wrap(Dom.GetElementById(id)); }
		public IElement CreateElement(string tagName) { return Wrap(Dom.CreateElement(tagName)); }
		public IElementCollection GetElementsByTagName(string tag) { return List(Dom.GetElementsByTagName(tag)); }
		public string Title { get { return Dom.Title; } set { Dom.Title = value; Changed(); } }
		public string Url { get { return url; } }
		public IElement Body { get { return Wrap(Dom.Body); } }
		public IElement DocumentElement { get { return Wrap(Dom.DocumentElement); } }

		/// <summary>
		/// Page scripts do not run here.
		/// </summary>
		public string InvokeScript(string script) { return null; }

		public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
		public IElement GetElement(int x, int y) { throw new NotSupportedException(); }
		public void Write(string text) { throw new NotSupportedException(); }
		public IElement Active { get { throw new NotSupportedException(); } }
		public string ActiveLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IElementCollection Anchors { get { throw new NotSupportedException(); } }
		public IElementCollection Applets { get { throw new NotSupportedException(); } }
		public string Background { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string BackColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string Charset { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string Cookie { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IDocumentType DocType { get { return null; } }
		public string Domain { get { throw new NotSupportedException(); } }
		public string ForeColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IElementCollection Forms { get { throw new NotSupportedException(); } }
		public IElementCollection Images { get { throw new NotSupportedException(); } }
		public IDOMImplementation Implementation { get { throw new NotSupportedException(); } }
		public string LinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IElementCollection Links { get { throw new NotSupportedException(); } }
		public IStylesheetList Stylesheets { get { throw new NotSupportedException(); } }
		public string VisitedLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IWindow Window { get { throw new NotSupportedException(); } }

		public event EventHandler LoadStopped;
	}
#pragma warning restore 67
}
