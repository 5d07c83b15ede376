using System;

namespace BriraFen.Lbw.Database.Utility {

    /// <summary>有關事件引數的訊息</summary>
    public class XEventArgs : EventArgs {
        /// <summary>初始化 XEventArgs 類別的新執行個體。</summary>
        /// <param name="tag">包含事件資料的物件。</param>
        public XEventArgs(object tag) {
            // The object is kept as given, with no copy or null check, and the Tag setter can
            // replace it later.
            this.tag = tag;
        }

        /// <summary>取得或設定事件資料。</summary>
        public object Tag { get { return tag; } set { tag = value; } }

        private object tag;
    }
}
