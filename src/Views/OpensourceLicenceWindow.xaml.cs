/*
 * Binds a fixed table of library entries to the list and, on each selection change, looks up the
 * full licence text by matching the selected entry's Licence string against a second fixed table,
 * then shows it in the text box scrolled to the top. The two tables are joined only by those
 * strings, so an entry whose Licence matches no WholeSentences name empties the text box. The
 * constructor first positions the window against the parent main window, then binds the list and
 * selects its first row so a licence is already shown on opening. Closing in any way raises
 * CloseEvent to whoever subscribed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Messenger.Commons.Utils;

namespace Messenger.Views
{
    /// <summary>
    /// Lists the open-source libraries the program ships with. Selecting one shows the full text
    /// of its licence below the list.
    /// </summary>
    public partial class OpensourceLicenceWindow : Window
    {
        /// <summary>
        /// Raised once, with this window as sender and EventArgs.Empty, after the window has
        /// closed; when nothing has subscribed it stays null and nothing is raised.
        /// </summary>
        public event EventHandler CloseEvent;

        /// <summary>
        /// Used both as an entry's Licence value and as a WholeSentences name, so the join in the
        /// selection handler holds as long as both sides use these constants rather than separately
        /// typed literals.
        /// </summary>
        private const string MitName = "MIT License";
        /// <summary>
        /// Same join key as MitName, for the entries under the Apache text; of the six entries,
        /// four use this name and two use MitName.
        /// </summary>
        private const string ApacheName = "Apache License 2.0";

        /// <summary>
        /// Static, so every instance of this window binds the same list object, and the list shows
        /// the entries in the order written here.
        /// </summary>
        private static readonly List<OpensourceLicence> Licences = new List<OpensourceLicence>
        {
            new OpensourceLicence { Name = "Newtonsoft.Json", Copyright = "Copyright (c) 2007 James Newton-King", Url = "https://www.newtonsoft.com/json", Licence = MitName },
            new OpensourceLicence { Name = "RestSharp", Copyright = "Copyright (c) John Sheehan, Andrew Young, Alexey Zimarev and RestSharp community", Url = "https://restsharp.dev/", Licence = ApacheName },
            new OpensourceLicence { Name = "Apache log4net", Copyright = "Copyright 2004-2017 The Apache Software Foundation", Url = "https://logging.apache.org/log4net/", Licence = ApacheName },
            new OpensourceLicence { Name = "Html Agility Pack", Copyright = "Copyright (c) ZZZ Projects Inc.", Url = "https://html-agility-pack.net/", Licence = MitName },
            new OpensourceLicence { Name = "WebSocket4Net", Copyright = "Copyright (c) Kerry Jiang", Url = "https://github.com/kerryjiang/WebSocket4Net", Licence = ApacheName },
            new OpensourceLicence { Name = "SuperSocket.ClientEngine", Copyright = "Copyright (c) Kerry Jiang", Url = "https://github.com/kerryjiang/SuperSocket.ClientEngine", Licence = ApacheName }
        };

        /// <summary>
        /// MitText and ApacheText are const, so they already hold their values here even though
        /// they are declared further down; as static readonly fields declared below, they would
        /// still be null when this initializer runs, because static field initializers run in
        /// textual order. Find returns the first match, so a second entry with the same name would
        /// never be shown.
        /// </summary>
        private static readonly List<OpensourceLicenseWholeSentence> WholeSentences = new List<OpensourceLicenseWholeSentence>
        {
            new OpensourceLicenseWholeSentence(MitName, MitText),
            new OpensourceLicenseWholeSentence(ApacheName, ApacheText)
        };

        /// <summary>
        /// The parent must not be null, because its WindowState, Top and position are read
        /// directly.
        /// </summary>
        public OpensourceLicenceWindow(MainWindow parent)
        {
            // Must come first, because it creates LicenceList and WholeSentenceText and applies
            // the Width that the placement below reads.
            InitializeComponent();

            // Placed beside the main window like the other child windows, or centred on screen
            // when the main window is maximized.
            if (!parent.WindowState.Equals(WindowState.Maximized))
            {
                // Passes this window's own Width, which at this point is the value set by
                // InitializeComponent.
                Left = GlobalFunc.GetCreateWinLeftPos(parent, Width);
                // Aligns the top edge with the main window's top edge.
                Top = parent.Top;
            }
            else
            {
                // Left and Top are not set on this path; the startup location takes effect because
                // it is set before the window is shown.
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // The shared static list is bound directly, so the rows reflect exactly the entries in
            // Licences.
            LicenceList.ItemsSource = Licences;
            // Moving the selection to the first row is what runs the selection handler on opening,
            // so the text box starts with the first library's licence instead of being empty.
            LicenceList.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every selection change, including one that leaves nothing selected.
        /// </summary>
        private void LicenceList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The as-cast yields null when SelectedItem is null or is not a licence entry.
            var licence = LicenceList.SelectedItem as OpensourceLicence;
            // With no entry selected the handler returns early and leaves the previously shown
            // text in place.
            if (licence == null)
                return;

            // A linear search using exact, case-sensitive string equality; for example, selecting
            // RestSharp, whose Licence is ApacheName, finds the second WholeSentences entry and
            // shows ApacheText.
            var sentence = WholeSentences.Find(item => item.Name == licence.Licence);
            // A licence name with no matching text clears the box, so the previous library's
            // licence is never left showing under the wrong entry.
            WholeSentenceText.Text = sentence != null ? sentence.Content : "";
            // Each newly shown licence starts at its first line, wherever the previous text had
            // been scrolled to.
            WholeSentenceText.ScrollToHome();
        }

        /// <summary>
        /// Close ends in the same closed handling as Escape, so the owner is notified either way.
        /// </summary>
        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The title bar lets the user drag the window.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, which holds inside a
            // MouseLeftButtonDown handler; called at other times it throws
            // InvalidOperationException.
            DragMove();
        }

        /// <summary>
        /// Only Escape is acted on; every other key passes through unhandled.
        /// </summary>
        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            // Escape gives the same result as the close button.
            if (e.Key == Key.Escape)
            {
                // Closing here leads to the same closed handling and CloseEvent as the other ways
                // out.
                Close();
                // Marking the event handled stops the Escape press from routing any further once
                // the window is closing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every way of closing ends here, so the owner can forget this window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The null check covers the case where no owner subscribed; the event is raised on the
            // thread that closed the window.
            if (CloseEvent != null)
                CloseEvent(this, EventArgs.Empty);
        }

        #region Licence texts
        /// <summary>
        /// Shown for every entry whose Licence is MitName; in this verbatim literal each doubled
        /// quote becomes one quote mark, and the line breaks are kept exactly as they appear in the
        /// displayed text.
        /// </summary>
        private const string MitText = @"Permission is hereby granted, free of charge, to any person obtaining a copy of
this software and associated documentation files (the ""Software""), to deal in
the Software without restriction, including without limitation the rights to
use, copy, modify, merge, publish, distribute, sublicense, and/or sell copies of
the Software, and to permit persons to whom the Software is furnished to do so,
subject to the following conditions:

The above copyright notice and this permission notice shall be included in all
copies or substantial portions of the Software.

THE SOFTWARE IS PROVIDED ""AS IS"", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR
IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS
FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE AUTHORS OR
COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER
IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN
CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE SOFTWARE.";

        /// <summary>
        /// Shown for every entry whose Licence is ApacheName; the verbatim literal keeps the
        /// leading spaces, so the centred heading and the section indentation appear as written,
        /// and the scroll reset makes the view open at that heading.
        /// </summary>
        private const string ApacheText = @"                                 Apache License
                           Version 2.0, January 2004
                        http://www.apache.org/licenses/

   TERMS AND CONDITIONS FOR USE, REPRODUCTION, AND DISTRIBUTION

   1. Definitions.

      ""License"" shall mean the terms and conditions for use, reproduction,
      and distribution as defined by Sections 1 through 9 of this document.

      ""Licensor"" shall mean the copyright owner or entity authorized by
      the copyright owner that is granting the License.

      ""Legal Entity"" shall mean the union of the acting entity and all
      other entities that control, are controlled by, or are under common
      control with that entity. For the purposes of this definition,
      ""control"" means (i) the power, direct or indirect, to cause the
      direction or management of such entity, whether by contract or
      otherwise, or (ii) ownership of fifty percent (50%) or more of the
      outstanding shares, or (iii) beneficial ownership of such entity.

      ""You"" (or ""Your"") shall mean an individual or Legal Entity
      exercising permissions granted by this License.

      ""Source"" form shall mean the preferred form for making modifications,
      including but not limited to software source code, documentation
      source, and configuration files.

      ""Object"" form shall mean any form resulting from mechanical
      transformation or translation of a Source form, including but
      not limited to compiled object code, generated documentation,
      and conversions to other media types.

      ""Work"" shall mean the work of authorship, whether in Source or
      Object form, made available under the License, as indicated by a
      copyright notice that is included in or attached to the work
      (an example is provided in the Appendix below).

      ""Derivative Works"" shall mean any work, whether in Source or Object
      form, that is based on (or derived from) the Work and for which the
      editorial revisions, annotations, elaborations, or other modifications
      represent, as a whole, an original work of authorship. For the purposes
      of this License, Derivative Works shall not include works that remain
      separable from, or merely link (or bind by name) to the interfaces of,
      the Work and Derivative Works thereof.

      ""Contribution"" shall mean any work of authorship, including
      the original version of the Work and any modifications or additions
      to that Work or Derivative Works thereof, that is intentionally
      submitted to Licensor for inclusion in the Work by the copyright owner
      or by an individual or Legal Entity authorized to submit on behalf of
      the copyright owner. For the purposes of this definition, ""submitted""
      means any form of electronic, verbal, or written communication sent
      to the Licensor or its representatives, including but not limited to
      communication on electronic mailing lists, source code control systems,
      and issue tracking systems that are managed by, or on behalf of, the
      Licensor for the purpose of discussing and improving the Work, but
      excluding communication that is conspicuously marked or otherwise
      designated in writing by the copyright owner as ""Not a Contribution.""

      ""Contributor"" shall mean Licensor and any individual or Legal Entity
      on behalf of whom a Contribution has been received by Licensor and
      subsequently incorporated within the Work.

   2. Grant of Copyright License. Subject to the terms and conditions of
      this License, each Contributor hereby grants to You a perpetual,
      worldwide, non-exclusive, no-charge, royalty-free, irrevocable
      copyright license to reproduce, prepare Derivative Works of,
      publicly display, publicly perform, sublicense, and distribute the
      Work and such Derivative Works in Source or Object form.

   3. Grant of Patent License. Subject to the terms and conditions of
      this License, each Contributor hereby grants to You a perpetual,
      worldwide, non-exclusive, no-charge, royalty-free, irrevocable
      (except as stated in this section) patent license to make, have made,
      use, offer to sell, sell, import, and otherwise transfer the Work,
      where such license applies only to those patent claims licensable
      by such Contributor that are necessarily infringed by their
      Contribution(s) alone or by combination of their Contribution(s)
      with the Work to which such Contribution(s) was submitted. If You
      institute patent litigation against any entity (including a
      cross-claim or counterclaim in a lawsuit) alleging that the Work
      or a Contribution incorporated within the Work constitutes direct
      or contributory patent infringement, then any patent licenses
      granted to You under this License for that Work shall terminate
      as of the date such litigation is filed.

   4. Redistribution. You may reproduce and distribute copies of the
      Work or Derivative Works thereof in any medium, with or without
      modifications, and in Source or Object form, provided that You
      meet the following conditions:

      (a) You must give any other recipients of the Work or
          Derivative Works a copy of this License; and

      (b) You must cause any modified files to carry prominent notices
          stating that You changed the files; and

      (c) You must retain, in the Source form of any Derivative Works
          that You distribute, all copyright, patent, trademark, and
          attribution notices from the Source form of the Work,
          excluding those notices that do not pertain to any part of
          the Derivative Works; and

      (d) If the Work includes a ""NOTICE"" text file as part of its
          distribution, then any Derivative Works that You distribute must
          include a readable copy of the attribution notices contained
          within such NOTICE file, excluding those notices that do not
          pertain to any part of the Derivative Works, in at least one
          of the following places: within a NOTICE text file distributed
          as part of the Derivative Works; within the Source form or
          documentation, if provided along with the Derivative Works; or,
          within a display generated by the Derivative Works, if and
          wherever such third-party notices normally appear. The contents
          of the NOTICE file are for informational purposes only and
          do not modify the License. You may add Your own attribution
          notices within Derivative Works that You distribute, alongside
          or as an addendum to the NOTICE text from the Work, provided
          that such additional attribution notices cannot be construed
          as modifying the License.

      You may add Your own copyright statement to Your modifications and
      may provide additional or different license terms and conditions
      for use, reproduction, or distribution of Your modifications, or
      for any such Derivative Works as a whole, provided Your use,
      reproduction, and distribution of the Work otherwise complies with
      the conditions stated in this License.

   5. Submission of Contributions. Unless You explicitly state otherwise,
      any Contribution intentionally submitted for inclusion in the Work
      by You to the Licensor shall be under the terms and conditions of
      this License, without any additional terms or conditions.
      Notwithstanding the above, nothing herein shall supersede or modify
      the terms of any separate license agreement you may have executed
      with Licensor regarding such Contributions.

   6. Trademarks. This License does not grant permission to use the trade
      names, trademarks, service marks, or product names of the Licensor,
      except as required for reasonable and customary use in describing the
      origin of the Work and reproducing the content of the NOTICE file.

   7. Disclaimer of Warranty. Unless required by applicable law or
      agreed to in writing, Licensor provides the Work (and each
      Contributor provides its Contributions) on an ""AS IS"" BASIS,
      WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or
      implied, including, without limitation, any warranties or conditions
      of TITLE, NON-INFRINGEMENT, MERCHANTABILITY, or FITNESS FOR A
      PARTICULAR PURPOSE. You are solely responsible for determining the
      appropriateness of using or redistributing the Work and assume any
      risks associated with Your exercise of permissions under this License.

   8. Limitation of Liability. In no event and under no legal theory,
      whether in tort (including negligence), contract, or otherwise,
      unless required by applicable law (such as deliberate and grossly
      negligent acts) or agreed to in writing, shall any Contributor be
      liable to You for damages, including any direct, indirect, special,
      incidental, or consequential damages of any character arising as a
      result of this License or out of the use or inability to use the
      Work (including but not limited to damages for loss of goodwill,
      work stoppage, computer failure or malfunction, or any and all
      other commercial damages or losses), even if such Contributor
      has been advised of the possibility of such damages.

   9. Accepting Warranty or Additional Liability. While redistributing
      the Work or Derivative Works thereof, You may choose to offer,
      and charge a fee for, acceptance of support, warranty, indemnity,
      or other liability obligations and/or rights consistent with this
      License. However, in accepting such obligations, You may act only
      on Your own behalf and on Your sole responsibility, not on behalf
      of any other Contributor, and only if You agree to indemnify,
      defend, and hold each Contributor harmless for any liability
      incurred by, or claims asserted against, such Contributor by reason
      of your accepting any such warranty or additional liability.

   END OF TERMS AND CONDITIONS

   APPENDIX: How to apply the Apache License to your work.

      To apply the Apache License to your work, attach the following
      boilerplate notice, with the fields enclosed by brackets ""[]""
      replaced with your own identifying information. (Don't include
      the brackets!)  The text should be enclosed in the appropriate
      comment syntax for the file format. We also recommend that a
      file or class name and description of purpose be included on the
      same ""printed page"" as the copyright notice for easier
      identification within third-party archives.

   Copyright [yyyy] [name of copyright owner]

   Licensed under the Apache License, Version 2.0 (the ""License"");
   you may not use this file except in compliance with the License.
   You may obtain a copy of the License at

       http://www.apache.org/licenses/LICENSE-2.0

   Unless required by applicable law or agreed to in writing, software
   distributed under the License is distributed on an ""AS IS"" BASIS,
   WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or implied.
   See the License for the specific language governing permissions and
   limitations under the License.";
        #endregion
    }
}
