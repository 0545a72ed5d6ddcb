/*
 * The view-model base requires LoadData and raises PropertyChanged by property name, given either
 * as a string or taken from an expression. Dispose forwards to the overridable OnDispose hook.
 * AddRowNumbers uses reflection to write 1-based positions into a list's items.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 所有视图模型(ViewModel)的父类
    /// 前端页面的数据均可以从此类继承而来
    /// </summary>
    public abstract class BaseVModel : INotifyPropertyChanged, IDisposable
    {
        public abstract void LoadData();

        #region INotifyPropertyChanged Members 用于更新Model的接口
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// 返回页面
        /// </summary>
        public RelayCommand NavBackCmd { get; set; }
        public RelayCommand NavBackNoHisCmd { get; set; }
        protected void OnPropertyChanged(Expression<Action> action)
        {
            string propertyName = GetPropertyName(action);
            OnPropertyChanged(propertyName);
            //执行OnPropertyChanged，将属性的名称字符串传入执行
        }

        /// <summary>
        /// The cast throws if the body is not a member access. Unlike the generic overload, it
        /// accepts fields as well as properties.
        /// </summary>
        private static string GetPropertyName(Expression<Action> action)
        {
            //将Expression对象强制转化为MemberExpression类型，然后返回其中的Member名，其实就是属性名
            MemberExpression expr = (MemberExpression)action.Body;
            string propertyName = expr.Member.Name;
            return propertyName;
        }

        /// <summary>
        /// With no subscribers, nothing is raised and the call has no effect.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                //获取属性名字符串，构建事件参数
                PropertyChangedEventArgs eventArgs = new PropertyChangedEventArgs(propertyName);
                //启动事件，传入事件名和参数
                this.PropertyChanged(this, eventArgs);

            }
        }

        /// <summary>
        /// For example, GetPropertyName(() =&gt; Count) returns "Count". A null expression, a body
        /// that is not a member access, or a member that is not a property each throws.
        /// </summary>
        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            //if argument is null,then throw exception.
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");

            }
            //if parameter is not MemberExpression,then throw exception.
            MemberExpression memberexpression = propertyExpression.Body as MemberExpression;
            if (memberexpression == null)
            {
                throw new ArgumentException("Invalid argument", "propertyExpression");
            }
            //if MemberInfo is not PropertyInfo,then throw exception.
            PropertyInfo property = memberexpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("Argument is not a property", "propertyExpression");
            }
            //if all validation are passed,return Property's name.
            return property.Name;
        }
        /// <summary>
        /// Subclasses release resources by overriding OnDispose, which runs every time Dispose is
        /// called.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }
        protected virtual void OnDispose()
        {
        }

        #region 内部调用

        internal void AddRowNumbers<T>(IList<T> list, int startIndex) where T : class
        {
            // The property is looked up on the declared type T, not on each item's runtime type,
            // and it must accept an int.
            PropertyInfo propertyInfo = typeof(T).GetProperty("ShowPageIndex");

            if (propertyInfo == null)
            {
                return;
            }
            // Items of a type without the property, or a null list, leave the method without
            // changes.
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Each item gets its position plus startIndex. For example, startIndex 20 with
                // three items writes 21, 22 and 23.
                propertyInfo.SetValue(list[i], i + 1 + startIndex, null);
            }
        }
        #endregion
    }
}
