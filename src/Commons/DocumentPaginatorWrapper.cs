using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Messenger.Commons
{
    /// <summary>
    /// Wraps a paginator so that every page keeps a margin: the inner paginator lays out on the
    /// page size less the margin on each side (margin.Width left and right, margin.Height top and
    /// bottom), and each page's visual is moved in by the margin on a page of the full size.
    /// Setting PageSize later (e.g. to the printer's media size) resizes the inner pages the same way.
    /// </summary>
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private readonly DocumentPaginator _paginator;
        private readonly Size _margin;
        private Size _pageSize;

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin)
        {
            _paginator = paginator;
            _margin = margin;
            PageSize = pageSize;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = _paginator.GetPage(pageNumber);
            // Past the last page the inner paginator answers Missing, which ends printing.
            if (page == DocumentPage.Missing)
            {
                return page;
            }

            ContainerVisual newPage = new ContainerVisual();
            newPage.Children.Add(page.Visual);
            newPage.Transform = new TranslateTransform(_margin.Width, _margin.Height);

            return new DocumentPage(newPage, _pageSize, Move(page.BleedBox), Move(page.ContentBox));
        }

        public override void ComputePageCount()
        {
            _paginator.ComputePageCount();
        }

        public override bool IsPageCountValid
        {
            get { return _paginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return _paginator.PageCount; }
        }

        public override Size PageSize
        {
            get { return _pageSize; }
            set
            {
                _pageSize = value;
                _paginator.PageSize = new Size(value.Width - _margin.Width * 2, value.Height - _margin.Height * 2);
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return _paginator.Source; }
        }

        private Rect Move(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return rect;
            }

            return new Rect(rect.Left + _margin.Width, rect.Top + _margin.Height, rect.Width, rect.Height);
        }
    }
}
