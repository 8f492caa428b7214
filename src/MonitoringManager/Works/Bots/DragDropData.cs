using System.Windows;
using System.Windows.Documents;

namespace ZennoTo.MonitoringManager.Works.Bots
{
    /// <summary>
    /// ドラッグアンドドロップ中の状態を保持するクラスです.
    /// </summary>
    public class DragDropData
    {
        /// <summary>マウスボタンを押した位置</summary>
        public Point StartPoint { get; set; }

        /// <summary>ドラッグ中かどうか</summary>
        public bool IsDragging { get; set; }

        /// <summary>ドロップを受け付ける範囲</summary>
        public FrameworkElement DragScope { get; set; }

        /// <summary>ドラッグ表示用のウィンドウ（使用時のみ）</summary>
        public Window DragdropWindow { get; set; }

        /// <summary>ドラッグ中のイメージを描画するアドーナー</summary>
        public DragDropAdorner Adorner { get; set; }

        /// <summary>アドーナーを載せるレイヤー</summary>
        public AdornerLayer Layer { get; set; }

        /// <summary>ドラッグがDragScopeの外に出たかどうか</summary>
        public bool DragHasLeftScope { get; set; }
    }
}
