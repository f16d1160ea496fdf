using System.Collections.Generic;

using DorraBex.objects;

namespace DorraBex.interfaces
{
    /// <summary>
    /// the handler is responsible to keep the data consistent
    /// and to update it when changes where done in the db.
    /// </summary>
    internal interface IDataHandler
    {
        // history data
        HistoricData AddHistoricData ( HistoricData historicData );
        HistoricData GetHistoricData ( long id );
        /// <summary>
        /// Takes entries from GetHistoricDataOverviewList and returns the complete objects for
        /// them.
        /// </summary>
        List<HistoricData> LoadCompleteHistoricDataObjects (List<HistoricData> overviewHistoricDataList);

        List<HistoricData> GetHistoricDataOverviewList ( );

        void RemoveHistoricData ( HistoricData toBeDeleted );
        /// <summary>
        /// List overload of the single-item removal above.
        /// </summary>
        void RemoveHistoricData ( List<HistoricData> toBeDeleted );

        // data sets
        DataSet AddDataSet ( DataSet dataSet );
        void AddDataSets ( List<DataSet> parsedList );
        DataSet GetDataSet ( long id );
        /// <summary>
        /// Same as for history data: overview entries in, complete data sets out.
        /// </summary>
        List<DataSet> LoadCompleteDataSets (List<DataSet> overviewDataSet);

        List<DataSet> GetDataSetList ( );
        List<DataSet> GetDataSetOverviewList ( );
        void RemoveDataSet ( DataSet toBeDeleted );
        void RemoveDataSet ( List<DataSet> toBeDeleted );
        void RemoveAllOnlineDataSets ( );

        void SetCurrentDataSetListVersion ( string parsedVersion );

    } // EoI IDataHandler
} // EoN DorraBex.interfaces
