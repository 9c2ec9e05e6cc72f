/*
 * Backs the image preview window. It tracks the selected image by message sequence and steps left
 * or right through the chat window's image list, asking the chat window model to cache each newly
 * selected image. It also enables or disables the page buttons, saves image bytes through a save
 * dialog, and holds the pen settings for drawing on the image. Undo and redo work from
 * InkCanvasMemento snapshots of the canvas.
 */
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;
using log4net;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;

namespace Messenger.ViewModels
{
    public class ImagePreviewViewModel : ViewModelBase
    {
        string _selectMsgSeq;
        string _roomSeq;
        bool _isZoomed;

        /// <summary>
        /// Also used to reach the chat window, whose ImageMsgFileList drives paging.
        /// </summary>
        ImagePreviewWindow _imagePreviewWindow;

        /// <summary>
        /// 공유하기 기능이 추가됨에 따라 Ctrl + Z, Ctrl + Y 도 사용하는 클래스를 쓰기 위한 변수 및 멤버 함수들
        /// </summary>
        UndoRedo undoRedo = new UndoRedo();
        DrawingAttributes _drawingAttributes = new DrawingAttributes();
        /// <summary>
        /// The setter raises a change only when the whole object is replaced. SetPenColor and the
        /// constructor change properties on the existing instance instead.
        /// </summary>
        public DrawingAttributes DrawingAttributes
        {
            get { return _drawingAttributes; }
            set
            {
                _drawingAttributes = value;
                OnPropertyChanged("DrawingAttributes");
            }
        }

        public ImagePreviewViewModel(ImagePreviewWindow imagePreviewWindow, string roomSeq, string msgSeq)
        {
            _imagePreviewWindow = imagePreviewWindow;
            _roomSeq = roomSeq;
            _selectMsgSeq = msgSeq;

            // ColorConverter parses "#RRGGBB" hex text. A string it cannot parse throws here,
            // during construction.
            SetPenColor("#216cd7");

            DrawingAttributes.FitToCurve = true;
        }

        public string SelectMsgSeq
        {
            get { return _selectMsgSeq; }
            set { _selectMsgSeq = value; }
        }

        public bool IsImageZoomed
        {
            get
            {
                return _isZoomed;
            }
            set
            {
                _isZoomed = value;
                OnPropertyChanged("IsImageZoomed");
            }
        }

        public void SetPenColor(string colorName)
        {
            Color color = (Color)ColorConverter.ConvertFromString(colorName);
            DrawingAttributes.Color = color;
        }

        public void ChangeSelectMsgSeq(string msgSeq)
        {
            _selectMsgSeq = msgSeq;
            ControlPageBtn();
        }

        /// <summary>
        /// Button state comes from the chat window's list, compared by MsgSeq. With list 10, 11,
        /// 12: selecting 10 gives left off and right on; 12 gives left on and right off; 11 turns
        /// both on. An empty list leaves both buttons as they were. A selection not in the list
        /// turns both on.
        /// </summary>
        public void ControlPageBtn()
        {
            var firstItem = _imagePreviewWindow._chatWindow.ViewModel.ImageMsgFileList.FirstOrDefault();
            var lastItem = _imagePreviewWindow._chatWindow.ViewModel.ImageMsgFileList.LastOrDefault();

            if (firstItem != null && lastItem != null)
            {
                // The first and last items share a MsgSeq only when the list holds one image, so
                // there is nowhere to page.
                if(firstItem.MsgSeq == lastItem.MsgSeq)
                {
                    _imagePreviewWindow.LeftPageBtn.IsEnabled = false;
                    _imagePreviewWindow.RightPageBtn.IsEnabled = false;
                }

                else 
                {
                    if (_selectMsgSeq.Equals(firstItem.MsgSeq))
                    {
                        _imagePreviewWindow.LeftPageBtn.IsEnabled = false;
                        _imagePreviewWindow.RightPageBtn.IsEnabled = true;
                    }
                    else if (_selectMsgSeq.Equals(lastItem.MsgSeq))
                    {
                        _imagePreviewWindow.LeftPageBtn.IsEnabled = true;
                        _imagePreviewWindow.RightPageBtn.IsEnabled = false;
                    }
                    else
                    {
                        _imagePreviewWindow.LeftPageBtn.IsEnabled = true;
                        _imagePreviewWindow.RightPageBtn.IsEnabled =  true;
                    }
                }
            }
        }

        public void NextGetImage(Direction direction, List<MsgFile> imageMsgFileList)
        {
            // FindIndex returns -1 when the current selection is missing. A Right step then lands
            // on index 0, the first image.
            var getIndex = imageMsgFileList.FindIndex(item => item.MsgSeq == _selectMsgSeq);

            if (direction == Direction.Left)
                getIndex--;
            else
                getIndex++;

            // Out-of-range steps keep the selection. For example, with 3 images, Right from index
            // 2 gives 3 and Left from index 0 gives -1; both are ignored, and the buttons are
            // still refreshed below.
            if(getIndex > -1 && getIndex < imageMsgFileList.Count())
            {
                _selectMsgSeq = imageMsgFileList[getIndex].MsgSeq;
                _imagePreviewWindow._chatWindow.ChatWindowModel.ImageCache(imageMsgFileList[getIndex].MsgSeq);
            }
            ControlPageBtn();
        }

        /// <summary>
        /// 현재 이미지를 저장합니다.
        /// </summary>
        /// <param name="imageData">이미지 데이터</param>
        public void SaveImage(byte[] imageData)
        {
            // Returning here means no dialog opens when there is no image.
            if (imageData == null)
                return;

            string filter = "PNG|*.png|JPG|*.jpg|GIF|*.gif|BMP|*.bmp";

            // The suggested file name joins today's date as yyyyMMdd with a number from
            // GlobalFunc.Random(0, 10000).
            string dateFilter = DateTime.Today.Date.ToString("yyyyMMdd");
            int rdNum = GlobalFunc.Random(0, 10000);

            string fileName = string.Format("zenvoza_{0}_{1}.png", dateFilter, rdNum);

            string filePath = GetFileNameFromDialog(filter, fileName);

            // A cancelled dialog yields an empty path, so nothing is written.
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            var bmpImg = imageData.ToBitmapImage();
            bmpImg.Save(filePath);
        }

        private string GetFileNameFromDialog(string filter, string fileName = "")
        {
            // This is the WinForms dialog. AddExtension appends the chosen filter's extension when
            // the user types a name without one.
            var sfd = new SaveFileDialog();
            sfd.Filter = filter;
            sfd.AddExtension = true;

            if (!string.IsNullOrWhiteSpace(fileName))
                sfd.FileName = fileName;

            if (sfd.ShowDialog() == DialogResult.OK)
                return sfd.FileName;

            return string.Empty;
        }

        /// <summary>
        /// InkCanvas 상태 변화 적용 함수
        /// </summary>
        /// <param name="inkCanvas"> 현재 InkCancvas 정보 </param>
        public void SetStateForUndoRedo(InkCanvas inkCanvas)
        {
            // Records a snapshot of the canvas as it is now, so a later undo can return to it.
            undoRedo.SetStateForUndoRedo(InkCanvasMemento.Create(inkCanvas));
        }

        /// <summary>
        /// Undo 작업 적용 함수
        /// </summary>
        /// <returns> Undo 수행한 정보 리턴 </returns>
        public InkCanvasMemento Undo(InkCanvas inkCanvas)
        {
            // The board as it is now is what a redo brings back.
            return undoRedo.Undo(InkCanvasMemento.Create(inkCanvas));
        }

        /// <summary>
        /// Redo 작업 적용 함수
        /// </summary>
        /// <returns> Redo 수행한 정보 리턴 </returns>
        public InkCanvasMemento Redo(InkCanvas inkCanvas)
        {
            // The current canvas snapshot goes to UndoRedo with the request. The returned memento
            // is the state to restore.
            return undoRedo.Redo(InkCanvasMemento.Create(inkCanvas));
        }
    }
}
