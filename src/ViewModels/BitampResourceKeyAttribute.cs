using System;
using System.Windows.Media.Imaging;

namespace Messenger.ViewModels
{
    /// <summary>
    /// OptionWindow에서 리소스 파일을 이용하기 위한 Attr.
    /// 하네스에 대한 방어막 설정 용도로 만든 Attribute가 있다(하네스 테스팅 시 로드된 어셈블리간의 일관성 체크로 인해 실패하는 경우가 생김)
    /// 이를 해결하기 위한 방향으로 옵션창에서 어셈블리에 연결된 Attr를 자신의 영역으로 복사하여 레퍼런스 문제를 해결함
    /// </summary>
    public class BitampResourceKeyAttribute : Attribute
    {
        public static readonly BitampResourceKeyAttribute Default;

        /// <summary>
        /// constructor.
        /// </summary>
        public BitampResourceKeyAttribute()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="bitmapKey"></param>
        public BitampResourceKeyAttribute(string bitmapKey)
            : base()
        {
            // The parameterless constructor passes an empty key. ResourceBitmapKey has only a
            // getter, so the key is fixed once the attribute is constructed.
            this.ResourceBitmapKey = bitmapKey;
        }

        /// <summary>
        /// ResourceBitmapKey
        /// </summary>
        public virtual String ResourceBitmapKey { get; }

        protected BitmapImage ResourceStringValue { get; set; }
    }
}
