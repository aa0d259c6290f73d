using System.ComponentModel;

namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// 代码项
    /// </summary>
    public class CommonCodeItem : Garveno.Client.Models.IEntity<int>, INotifyPropertyChanged
    {
        /// <summary>
        /// 数据库编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 代码编号
        /// </summary>
        public int CommonCodeId { get; set; }

        /// <summary>
        /// 代码项目编号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 代码项名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 实际的数据值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 是否缺省代码
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// 排序字段
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 可用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 选定，指示是否选中。仅用于客户端操作
        /// </summary>
        private bool _IsSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// 选定，指示是否选中。仅用于客户端操作
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }

}
