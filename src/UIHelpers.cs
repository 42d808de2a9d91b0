using System.Windows;
using System.Windows.Media;

namespace PresenSota
{
    /// <summary>
    /// 画面まわりの補助関数
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// 指定した位置にある要素か、その最も近い T 型の親要素を探す
        /// </summary>
        /// <typeparam name="T">探す要素の型</typeparam>
        /// <param name="reference">位置の基準となる要素</param>
        /// <param name="point">reference 上の位置</param>
        /// <returns>見つかった要素．なければ null</returns>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
            {
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (T)element;
        }
    }
}
