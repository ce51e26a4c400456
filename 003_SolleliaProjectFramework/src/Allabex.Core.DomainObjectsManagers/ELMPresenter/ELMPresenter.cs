using System;
using System.Data;
using System.Collections.Generic;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;

namespace Allabex.Core.DomainObjectsManagers.ELMPresenter
{
    /// <summary>
    /// Presenter for paging event-log entries. GetFirstEvents must run before GetNextEvents, and a
    /// query must succeed before PagesAvailable can be read.
    /// </summary>
    public class ELMPresenter : IELMPresenter
    {
        private readonly List<object> pars = new List<object>();
        private readonly ELMHelper helper = new ELMHelper();
        private readonly DomainProxy<DataSet> proxy = new DomainProxy<DataSet>();
        private readonly DomainProxy<object> oproxy = new DomainProxy<object>();
        private CommandArguments args;
        private int recCount;

        public ELMPresenter()
        {
            this.RecInPage = 0;
            this.Events = new DataTable();
        }

        /// <summary>
        /// Количество записей на странице, выставляется после первого запроса.
        /// </summary>
        public int RecInPage { get; private set; }

        /// <summary>
        /// Количество страниц (томов), если задать до получения данных
        /// приводит к ошибке. Заданное количество элементов выставляется
        /// после первого запроса.
        /// </summary>
        public int PagesAvailable
        {
            get
            {
                if (this.RecInPage < 1)
                {
                    throw new ApplicationException("Не задано количество элементов на странице."
                    + " Подсчет страниц не возможен.");
                }

                // Example: 45 records at 20 per page gives ceiling(2.25) = 3. Zero records gives
                // 0, which is reported as 1 page.
                var pages = (int)Math.Ceiling((double)recCount / RecInPage);
                return pages <= 0 ? 1 : pages;
            }
        }

        public void RefreshCategories()
        {
            var categoryArgs = CommandArgumentsBuilder.Create(false);
            var ds = this.proxy.ExecuteCommand(this.helper.SelectCatalogs, categoryArgs);
            if (ds != null && ds.Tables.Count > 0)
            {
                Categories = ds.Tables[0];
            }
        }

        /// <summary>
        /// Осуществляет получение событий журнала по заданным критериям, первой страницы
        /// с заданным количеством записей.
        /// </summary>
        /// <param name="recInPage">Кол-во записей, получаемых в Events</param>
        public void GetFirstEvents(int recInPage)
        {
            // The order of pars is the positional contract with helper.SelectEvents. GetNextEvents
            // overwrites slots 0 and 1 by index, so those two must stay Offset and PageLoad.
            this.pars.Clear();
            this.pars.Add(1); //Offset
            this.pars.Add(1); //PageLoad
            this.pars.Add(recInPage);
            // Dates are sent as text in the current culture's format, as CleanEvents also does.
            this.pars.Add(this.Periodstart.ToString());
            this.pars.Add(this.Periodend.ToString());
            this.pars.Add(this.Eventtype);
            this.pars.Add(this.Category);
            this.pars.Add(this.Pcname);
            this.pars.Add(this.Username);
            this.pars.Add(this.Message);
            this.pars.Add(this.Obj);
            this.pars.Add(this.Action);            
            // An empty sort column is sent as null rather than as an empty string.
            this.pars.Add(!String.IsNullOrEmpty(SortColumn) ? SortColumn : null);
            // The flag is inverted: ascending sends 0 and descending sends 1.
            this.pars.Add(this.SortAsc ? 0 : 1);
            args = CommandArgumentsBuilder.Create(this.pars.ToArray(), false);
            ExecuteQuery();
            // RecInPage is set only after the query returns. A failed query keeps the previous
            // page size.
            this.RecInPage = recInPage;
        }

        /// <summary>
        /// Получает набор событий из БД выполняя заранее сформированные параметры
        /// </summary>
        private void ExecuteQuery()
        {
            this.Events.BeginLoadData();
            try
            {
                Events.Clear();
                DataSet ds = this.proxy.ExecuteCommand(helper.SelectEvents, args);
                if (ds.Tables.Count > 1)
                {
                    // The second result table carries the total record count in its first cell. If
                    // that cell cannot be parsed, TryParse sets recCount to 0.
                    int.TryParse(ds.Tables[1].Rows[0][0].ToString(), out recCount);
                }
                // With a zero total, Events stays cleared and the result tables are not copied.
                if (recCount == 0)
                {
                    return;
                }

                this.Events = ds.Tables[0].Copy();
                // Captions are applied only when there are at least ten columns. SetOrdinal moves
                // the message column to position 9, which shifts columns 7–9 left by one.
                if (Events.Columns.Count > 9)
                {
                    Events.Columns[0].Caption = @"№ п.п.";
                    Events.Columns[1].Caption = @"С.Ид.";
                    Events.Columns[2].Caption = @"Тип";
                    Events.Columns[3].Caption = @"Время";
                    Events.Columns[4].Caption = @"Пользователь";
                    Events.Columns[5].Caption = @"Компьютер";
                    Events.Columns[6].Caption = @"Сообщение";
                    Events.Columns[7].Caption = @"Категория";
                    Events.Columns[8].Caption = @"Объект";
                    Events.Columns[9].Caption = @"Действие";
                    Events.Columns[6].SetOrdinal(9);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Не удалось получить данные", ex);
            }
            finally
            {
                this.Events.EndLoadData();
            }
        }

        /// <summary>
        /// Осуществить получение списка событий согласно страницы отчета.
        /// </summary>
        /// <param name="PageNo">Номер страницы(тома), может быть больше или
        /// меньше чем PagesAvailable</param>
        public void GetNextEvents(int PageNo)
        {
            if (this.args == null)
            {
                throw new ApplicationException("Основные параметры запроса не заданы."+
                " Метод может волнятся только после GetFirstEvents()");
            }
            ((object[])this.args.Arguments)[0] = 0; //Offset
            ((object[])this.args.Arguments)[1] = PageNo; //PageLoad
            // Only the offset and page slots change. The filters come from the array built in
            // GetFirstEvents, so property changes made after it take effect only when
            // GetFirstEvents is called again.
            ExecuteQuery();
        }

        /// <summary>
        /// Очищает список событий из таблицы в течении периода.
        /// </summary>
        /// <param name="pbegin">Время начала очистки.</param>
        /// <param name="pend">Время окончания очистки!</param>
        public object CleanEvents(DateTime pbegin, DateTime pend)
        {
            try
            {
                var pars = new object[] { pbegin.ToString(), pend.ToString() };
                var cleanArgs = CommandArgumentsBuilder.Create(pars, false);
                return this.oproxy.ExecuteCommand(helper.Clear, cleanArgs);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Не удалось произвести очистку журнала событий)", ex);
            }
        }

        /// <summary>
        /// Полная очистка журнала событий.
        /// </summary>
        public object CleanEvents()
        {
            try
            {
                var pars = new object[2];
                var cleanArgs = CommandArgumentsBuilder.Create(pars, false);
                // The arguments have the same two-slot shape as the dated overload, with both
                // bounds null.
                return this.oproxy.ExecuteCommand(helper.Clear, cleanArgs);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Не удалось произвести полную очистку журнала событий)", ex);
            }
        }

        /// <summary>
        /// Начало периода выборки
        /// </summary>
        public DateTime Periodstart { get; set; }

        /// <summary>
        /// Конец периода выборки
        /// </summary>
        public DateTime Periodend { get; set; }

        /// <summary>
        /// Тип события: информация, предупреждение, ошибка
        /// </summary>
        public byte? Eventtype { get; set; }

        /// <summary>
        /// Источник события
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Компьютер на котором произошло событие
        /// </summary>
        public string Pcname { get; set; }

        /// <summary>
        /// Имя пользователя вызвавшего событие
        /// </summary>
        public string Username { get; set; }

        public string Message { get; set; }

        public string Obj { get; set; }

        public string Action { get; set; }

        public DataTable Categories;

        /// <summary>
        /// сортировка ASC
        /// </summary>
        public bool SortAsc { get; set; }

        /// <summary>
        /// колонка, по которой сортируем
        /// </summary>
        public string SortColumn { get; set; }

        /// <summary>
        /// Порция событий, полученная с помощью GetFirstEvents или GetNextEvents
        /// </summary>
        public DataTable Events { get; private set; }
    }
}
