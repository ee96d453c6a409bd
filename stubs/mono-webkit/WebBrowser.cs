// Stand-in for Mono's WebKit browser engine (mono-webkit.dll, which Mono.WebBrowser loads when
// MONO_BROWSER_ENGINE=webkit), in place of the Internet Explorer engine that DTAUSmacher's
// WebBrowser has on Windows. It loads local page files into a DOM, raises the load events that
// System.Windows.Forms.WebBrowser turns into Navigating and DocumentCompleted, runs no page
// script, and shows each page plainly as Windows Forms controls. Members that DTAUSmacher never
// reaches throw NotSupportedException.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AngleSharp.Html.Parser;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using Dom = AngleSharp.Dom;

namespace Mono.WebKit
{
#pragma warning disable 67
	public class WebBrowser : IWebBrowser, INavigation
	{
		private readonly Document document;
		private bool loaded;
		private bool pending;
		private Control host;
		private FlowLayoutPanel view;
		private Control last;

		public WebBrowser()
		{
			document = new Document(this);
		}

		public bool Load(IntPtr handle, int width, int height)
		{
			host = Control.FromHandle(handle);
			view = new FlowLayoutPanel();
			view.Dock = DockStyle.Fill;
			view.AutoScroll = true;
			view.BackColor = Color.White;
			host.Controls.Add(view);
			return true;
		}

		public bool Initialized { get { return host != null; } }
		public IDocument Document { get { return loaded ? document : null; } }
		public INavigation Navigation { get { return this; } }

		public void Go(string url)
		{
			Go(url, LoadFlags.None);
		}

		public void Go(string url, LoadFlags flags)
		{
			if (LoadStarted != null) {
				LoadStarted(this, new LoadStartedEventArgs(url, ""));
			}
			Open(new Uri(url));
		}

		public void Reload(ReloadOption option)
		{
			Go(document.Url);
		}

		public void Reload()
		{
			Reload(ReloadOption.None);
		}

		/// <summary>
		/// Loads a page file, whatever the case of its name as on Windows, and finishes before it
		/// returns.
		/// </summary>
		private void Open(Uri uri)
		{
			string path = uri.LocalPath;
			if (!File.Exists(path)) {
				foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path))) {
					if (string.Equals(Path.GetFileName(file), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) {
						path = file;
					}
				}
			}
			document.Load(new HtmlParser().ParseDocument(File.ReadAllText(path)), uri.AbsoluteUri);
			loaded = true;
			if (LoadCommited != null) {
				LoadCommited(this, new LoadCommitedEventArgs(uri.AbsoluteUri));
			}
			if (LoadFinished != null) {
				LoadFinished(this, new LoadFinishedEventArgs(uri.AbsoluteUri));
			}
			Changed();
		}

		/// <summary>
		/// A link click raises Navigating while this page is still loaded, as Internet Explorer
		/// does, and a handler that sets Cancel keeps the page. Only local pages are opened.
		/// </summary>
		private void Follow(string href)
		{
			Uri here = new Uri(document.Url);
			// Internet Explorer keeps a '?' that starts a link to a file in the path, as %3F.
			Uri target = href.StartsWith("?") ? new Uri(here, "%3F" + href.Substring(1).Replace('\\', '/')) : new Uri(here, href);
			WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(target, "");
			typeof(System.Windows.Forms.WebBrowser).GetMethod("OnNavigating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, new object[] { e });
			if (!e.Cancel && target.IsFile) {
				Open(target);
			}
		}

		/// <summary>
		/// The page changed: it is shown again once the program's handler has returned.
		/// </summary>
		internal void Changed()
		{
			if (!pending && host != null && host.IsHandleCreated) {
				pending = true;
				host.BeginInvoke(new MethodInvoker(Show));
			}
		}

		/// <summary>
		/// Shows the page again. The keyboard focus of a control that goes passes to the WebBrowser
		/// itself, whose keys then raise its PreviewKeyDown.
		/// </summary>
		private void Show()
		{
			pending = false;
			if (view.ContainsFocus) {
				host.Focus();
			}
			view.SuspendLayout();
			while (view.Controls.Count > 0) {
				view.Controls[0].Dispose();
			}
			last = null;
			if (loaded && document.Dom.Body != null) {
				Show(document.Dom.Body, false, false);
			}
			view.ResumeLayout();
		}

		private static string Text(string text)
		{
			return Regex.Replace(text, @"\s+", " ").Trim();
		}

		/// <summary>
		/// A control's caption: its text, or else the title of an element inside it, which the
		/// program may change, or else its own title.
		/// </summary>
		private static string Caption(Dom.IElement e)
		{
			Dom.IElement titled = e.QuerySelector("[title]") ?? (e.HasAttribute("title") ? e : null);
			string text = Text(e.TextContent);
			return text.Length > 0 || titled == null ? text : titled.GetAttribute("title");
		}

		private void Add(Control control, bool bold, bool invalid)
		{
			if (control is Label) {
				control.AutoSize = true;
				control.MaximumSize = new Size(Math.Max(200, view.ClientSize.Width - 40), 0);
			} else if (control is ButtonBase) {
				control.AutoSize = true;
			}
			if (bold) {
				control.Font = new Font(view.Font, FontStyle.Bold);
			}
			if (invalid) {
				control.BackColor = Color.MistyRose;
			}
			control.PreviewKeyDown += KeyPressed;
			view.Controls.Add(control);
			last = control;
		}

		/// <summary>
		/// A key pressed in the page raises the WebBrowser's PreviewKeyDown, as in Internet Explorer.
		/// </summary>
		private void KeyPressed(object sender, PreviewKeyDownEventArgs e)
		{
			typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, new object[] { e });
		}

		private void Break()
		{
			if (last != null) {
				view.SetFlowBreak(last, true);
			}
		}

		/// <summary>
		/// Shows the children of a node: text, links, fields, buttons and every element with a
		/// click handler as controls, and block elements on lines of their own.
		/// </summary>
		private void Show(Dom.INode parent, bool bold, bool invalid)
		{
			foreach (Dom.INode child in parent.ChildNodes) {
				Dom.IElement e = child as Dom.IElement;
				if (e == null) {
					string text = child.NodeType == Dom.NodeType.Text ? Text(child.TextContent) : "";
					if (text.Length > 0) {
						Label label = new Label();
						label.Text = text;
						Add(label, bold, invalid);
					}
					continue;
				}
				Node node = document.Wrap(e);
				string tag = e.TagName;
				string type = (e.GetAttribute("type") ?? "text").ToLowerInvariant();
				bool wrong = invalid || e.ClassList.Contains("invalid");
				if (tag == "A" && e.HasAttribute("href")) {
					LinkLabel link = new LinkLabel();
					link.Text = Caption(e);
					link.LinkClicked += delegate { node.OnClick(); Follow(e.GetAttribute("href")); };
					Add(link, bold, false);
				} else if (tag == "INPUT" && type == "checkbox") {
					CheckBox box = new CheckBox();
					box.Checked = e.HasAttribute("checked");
					box.AutoSize = true;
					box.Click += delegate {
						if (box.Checked) {
							e.SetAttribute("checked", "True");
						} else {
							e.RemoveAttribute("checked");
						}
						node.OnClick();
					};
					Add(box, bold, wrong);
				} else if (node.Clickable || tag == "BUTTON" || (tag == "INPUT" && (type == "button" || type == "submit"))) {
					Button button = new Button();
					button.Text = tag == "INPUT" ? e.GetAttribute("value") : Caption(e);
					button.Click += delegate { node.OnClick(); };
					Add(button, bold, false);
				} else if (tag == "INPUT" && type != "hidden") {
					TextBox box = new TextBox();
					box.Text = e.GetAttribute("value") ?? "";
					box.ReadOnly = e.HasAttribute("readonly");
					int size;
					box.Width = 8 * (int.TryParse(e.GetAttribute("size"), out size) ? size : 20) + 10;
					EventHandler changed = delegate {
						if (box.Text != (e.GetAttribute("value") ?? "")) {
							e.SetAttribute("value", box.Text);
							node.FireEvent("onchange");
						}
					};
					box.Leave += changed;
					box.KeyDown += delegate(object sender, KeyEventArgs k) { if (k.KeyCode == Keys.Enter) changed(sender, k); };
					Add(box, bold, wrong);
				} else if (tag == "SELECT") {
					ComboBox list = new ComboBox();
					list.DropDownStyle = ComboBoxStyle.DropDownList;
					Dom.IElement[] options = System.Linq.Enumerable.ToArray(e.GetElementsByTagName("option"));
					foreach (Dom.IElement option in options) {
						list.Items.Add(Text(option.TextContent));
						if (option.HasAttribute("selected")) {
							list.SelectedIndex = list.Items.Count - 1;
						}
					}
					list.Width = 300;
					list.SelectionChangeCommitted += delegate {
						foreach (Dom.IElement option in options) {
							option.RemoveAttribute("selected");
						}
						options[list.SelectedIndex].SetAttribute("selected", "selected");
						e.SetAttribute("value", options[list.SelectedIndex].GetAttribute("value") ?? "");
						node.FireEvent("onchange");
					};
					Add(list, bold, wrong);
				} else if (tag == "BR") {
					Break();
				} else if (Regex.IsMatch(tag, "^(P|DIV|H[1-6]|TABLE|TBODY|THEAD|TR|UL|OL|LI|FORM|HR)$")) {
					Break();
					Show(e, bold || tag.StartsWith("H"), wrong);
					Break();
				} else if (!Regex.IsMatch(tag, "^(SCRIPT|STYLE|TITLE|HEAD)$")) {
					Show(e, bold || tag == "B" || tag == "TH", wrong);
				}
			}
		}

		public void Shutdown() { }
		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }
		public void Activate() { }
		public void Deactivate() { }
		public void Resize(int width, int height) { }

		/// <summary>
		/// Page scripts do not run here.
		/// </summary>
		public void ExecuteScript(string script) { }

		public void Render(byte[] data) { throw new NotSupportedException(); }
		public void Render(string html) { throw new NotSupportedException(); }
		public void Render(string html, string uri, string contentType) { throw new NotSupportedException(); }
		public IWindow Window { get { throw new NotSupportedException(); } }
		public bool Offline { get { return true; } set { throw new NotSupportedException(); } }
		public bool Back() { throw new NotSupportedException(); }
		public bool Forward() { throw new NotSupportedException(); }
		public void Home() { throw new NotSupportedException(); }
		public void Stop() { throw new NotSupportedException(); }
		public void Go(int index) { throw new NotSupportedException(); }
		public void Go(int index, bool relative) { throw new NotSupportedException(); }
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public int HistoryCount { get { return 1; } }

		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event EventHandler Focus;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event AlertEventHandler Alert;
		public event LoadStartedEventHandler LoadStarted;
		public event LoadCommitedEventHandler LoadCommited;
		public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
		public event LoadFinishedEventHandler LoadFinished;
		public event StatusChangedEventHandler StatusChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event ContextMenuEventHandler ContextMenuShown;
		public event NavigationRequestedEventHandler NavigationRequested;
	}
#pragma warning restore 67
}
