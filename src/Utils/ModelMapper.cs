using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using ChasmCommon;
using BralaNex.DataAccess;
using BralaNex.Model;
using VentsimObjects;
using Vector3 = System.Numerics.Vector3;

namespace BralaNex.Utils
{
    /// <summary>
    /// Handles all tasks concerning mapping DataNote data onto Airways
    /// </summary>
    public partial class ModelMapper
    {

        #region Private Fields

        private readonly INotesDataAccess _notesDataAccess;

        /// <summary>
        /// The unit multiplier the last MapLocationsToAirways applied to the locations, so that
        /// MapNoteDataToAirways can turn them back into model coordinates.
        /// </summary>
        private float _unitMultiplier = 1.0f;

        #endregion

        #region Public Events

        /// <summary>
        /// This event is raised when the last station has been fully loaded with note log data.
        /// It triggers updates to graphics such as the DataBoxes
        /// </summary>
        public event Action UpdateGraphicsForNoteDataBoxes;

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds a count of logs that contain data loaded from the DB and mapped to "stations" or objects in the model.
        /// </summary>
        private int _logCount;

        /// <summary>
        /// Holds a count of logs that contain data loaded from the DB and mapped to "stations" or objects in the model.
        /// </summary>
        public int LogCount { get => _logCount; set => _logCount = value; }

        /// <summary>
        /// Holds a count of records loaded from the DB.
        /// </summary>
        private int _recordCount;

        /// <summary>
        /// Holds a count of records loaded from the DB.
        /// </summary>
        public int RecordCount { get => _recordCount; set => _recordCount = value; }

        /// <summary>
        /// Holds a count of records mapped to objects in the model.
        /// </summary>
        private int _mapCount;

        /// <summary>
        /// Holds a count of records mapped to objects in the model.
        /// </summary>
        public int MapCount { get => _mapCount; set => _mapCount = value; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor takes an INoteDataAccess parameter
        /// </summary>
        /// <param name="notesDataAccess"></param>
        public ModelMapper(INotesDataAccess notesDataAccess)
        {
            _notesDataAccess = notesDataAccess;
        }

        /// <summary>
        /// Gets Sensor location and Type information, and then queries DB for Note Log data
        /// assigned by Sensor to those log of data, building a list of loaded data for each sensor.
        /// Each sensor is assigned to an Airway based on location information if available.
        /// These methods can take a while to run, at a few minutes to several hours depending
        /// on the size of model and number of logged data records produced by historical sensor readings.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<bool> GetNoteDataAsync(
            VentSimModel      model,
            ModelMappingDataFilterParams dataFilter,
            List<int>         visibleAirwaysCache,
            bool              skipRecheckForStations = false,
            bool              convertLocationUnits   = false)
        {

            // Copies the model's counts and flags into static ChasmVentSimModel state before the
            // singleton is fetched, so the singleton and the minXDim/minYDim/minZDim offsets used
            // while mapping reflect this model.
            ChasmVentSimModel.NoAirwaysToCopy = model.AirwaysArray.Count;
            ChasmVentSimModel.NoValveAirways = model.ValvesGroup.ValveArray.Count;
            ChasmVentSimModel.HasCustomDecoderRing = model.HasCustomDecoderRing == 1;
            ChasmVentSimModel.HasFixedValveFile = model.HasFixedValveFile == 1;
            ChasmVentSimModel.VentRecordPathFilename = model.VentRecordPathFilename;
            ChasmVentSimModel.DupChannelShowError = model.dupChannelShowError == 1;

            VentSimModel ventSimModel = ChasmVentSimModel.GetSingleton();

            // Call async method that returns with the data from the DB.
            // Filter by dates and startID entered by user in form
            await _notesDataAccess.GetModelMappingData(dataFilter);
            List<TypeVentsimSensor> sensors = _notesDataAccess.MappedVentsimNoteDataCache;

            // Map the station locations to airways.
            List<TypeSensorLocation> mappedLocations =
                await MapLocationsToAirways(model, null, visibleAirwaysCache, convertLocationUnits);

            // With no mapped stations the method stops and reports false, unless
            // skipRecheckForStations lets it go on and map records against an empty location list.
            if (mappedLocations.Count == 0 && !skipRecheckForStations)
                return false;

            // Map the sensor mapped locations to airways. This function is interested in
            // those records that have Multiple records.
            MapNoteDataToAirways(model, sensors, mappedLocations);

            // We're done loading data. Trigger event to draw final DataBoxes
            UpdateGraphicsForNoteDataBoxes?.Invoke();

            // Returns true even when no records were mapped; the result only reports whether
            // station mapping produced anything or was skipped.
            return true;
        }
        
        public async Task<bool> GetNoteLocationsOnlyAsync(
            VentSimModel      model,
            List<int>         visibleAirwaysCache,
            ModelMappingDataFilterParams filter,
            bool              convertLocationUnits = false)
         {

            // Same static setup as GetNoteDataAsync; it has to run before MapLocationsToAirways so
            // the coordinate offsets match this model.
            ChasmVentSimModel.NoAirwaysToCopy = model.AirwaysArray.Count;
            ChasmVentSimModel.NoValveAirways = model.ValvesGroup.ValveArray.Count;
            ChasmVentSimModel.HasCustomDecoderRing = model.HasCustomDecoderRing == 1;
            ChasmVentSimModel.HasFixedValveFile = model.HasFixedValveFile == 1;
            ChasmVentSimModel.VentRecordPathFilename = model.VentRecordPathFilename;
            ChasmVentSimModel.DupChannelShowError = model.dupChannelShowError == 1;

            VentSimModel ventSimModel = ChasmVentSimModel.GetSingleton();

            // The mapped list is discarded; the stations are updated in place, and true is always
            // returned.
            await MapLocationsToAirways(model, null, visibleAirwaysCache, convertLocationUnits);

            return true;
        }

        public async Task<List<TypeSensorLocation>> GetMappedLocations(VentSimModel model, List<int> visibleAirwaysCache, ModelMappingDataFilterParams filter, bool convertLocationUnits = false)
        {
            // The filter parameter is not used; every station location is loaded and mapped.
            return await MapLocationsToAirways(model, null, visibleAirwaysCache, convertLocationUnits);
        }

        /// <summary>
        /// Clears all mapped value of the current Airway.
        /// </summary>
        /// <param name="airway"></param>
        public void ClearAirwayData(Airway airway)
        {
            // Each value is cleared together with its timestamp, so a later SetNoteDataOnAirway
            // sees a null time and accepts the first record of that type.
            airway.Velocity = null;
            airway.VelocityDateTime = null;

            airway.Temperature = null;
            airway.TemperatureDateTime = null;

            airway.Pressure = null;
            airway.PressureDateTime = null;
        }

        /// <summary>
        /// Gets distinct list of data sources from note data results
        /// </summary>
        /// <returns></returns>
        public async Task<List<TypeVentsimSensor>> GetSensorTypeFromNoteDataAsync(ModelMappingDataFilterParams dataFilter)
        {
            // One source per station and record type, with the range and average of its readings.
            var resultDataSourcesList = (await _notesDataAccess.GetModelMappingData(dataFilter))
                                        .GroupBy(d => new { d.StationId, d.RecordTypeId });


            List<TypeVentsimSensor> uniqueDataSources = new List<TypeVentsimSensor>();
            foreach (var dataSource in resultDataSourcesList)
            {
                TypeVentsimSensor sensorSource = new TypeVentsimSensor
                {
                    SensorID         = dataSource.Key.StationId,
                    RecordType       = dataSource.Key.RecordTypeId,
                    MinRecordedValue = dataSource.Min(d => d.MetricValue),
                    MaxRecordedValue = dataSource.Max(d => d.MetricValue),
                    AverageValue     = dataSource.Average(d => d.MetricValue),
                };

                uniqueDataSources.Add(sensorSource);
            }

            // Return the distinct sources
            return uniqueDataSources;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Maps Sensor Locations to Airways in Model
        /// Calculates bearing between two points and searches bounding box for closest point
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sensorLocations"></param>
        /// <param name="convertLocationUnits"></param>
        /// <returns></returns>
        public async Task<List<TypeSensorLocation>> MapLocationsToAirways(
            VentSimModel                  model,
            List<TypeSensorLocation> sensorLocations,
            List<int>                visibleAirwaysCache,
            bool                          convertLocationUnits = false)
        {
            // A null list means load every station from the database; a supplied list is changed
            // in place, because X, Y and Z are overwritten.
            if (sensorLocations is null)
            {
                sensorLocations = (await _notesDataAccess.GetAllStations())
                                      .Select(s => new TypeSensorLocation
                                       {
                                           LocationType = LocationType.BySensorID,
                                           SensorID     = s.Id,
                                           X            = s.X,
                                           Y            = s.Y,
                                           Z            = s.Z,                                           
                                       }).ToList();
            }
            
            // This should verify that conversion only happens once. If the units are already in meters, we should
            // not subtract this value. Conversion only takes place once. If FeetToMeters is already true, then stop.
            var unitMultiplier = convertLocationUnits && !ChasmVentSimModel.bFeetToMeters ? (float) ChasmDefinesModule.FEET_TO_METERS: 1.0f;
            _unitMultiplier = unitMultiplier;

            // The box comes from visible airways only; an empty visibleAirwaysCache makes Min and
            // Max throw InvalidOperationException.
            var boundingAirwayBox = GetTrueBoundingBox(model, visibleAirwaysCache);

            ConcurrentDictionary<int, StationDataModel> noteStationsDict =
                new ConcurrentDictionary<int, StationDataModel>();

            // Runs in parallel across stations; each station keeps its own search distances.
            sensorLocations.AsParallel().ForAll(location =>
            {
                // Initialize a dictionary to track your closets connection distances for airways.
                ConcurrentDictionary<int, double> searchDistance    = new ConcurrentDictionary<int, double>();

                // convert Feet values to meters
                location.X = (location.X - ChasmVentSimModel.minXDim) * unitMultiplier;
                // Coordinates are moved to the model origin before scaling. For example, X = 1100
                // with minXDim = 100 and a multiplier of 0.3048 gives (1100 - 100) * 0.3048 =
                // 304.8.
                location.Y = (location.Y - ChasmVentSimModel.minYDim) * unitMultiplier;
                location.Z = (location.Z - ChasmVentSimModel.minZDim) * unitMultiplier;

                // Slots 0 to 7 start at double.MaxValue.
                for (int i = 0; i < 8; i++)
                {
                    searchDistance.TryAdd(i, double.MaxValue);
                }

                vectordbl3  p1                  = new vectordbl3(location.X ?? 0, location.Y ?? 0, location.Z ?? 0);

                // Stations outside the box plus a 5-unit margin are skipped and keep no airway
                // assignment.
                if (IsWithinZone(location, boundingAirwayBox, 5.0f) == false)
                {
                    return;
                }
                
                lineSegmentTrue[] validLines = PrepareAirwayLocations(model, visibleAirwaysCache, p1);
                
                var joints = ChasmVentSimModel.GetSingleton().JointsGroup.JointArray;

                foreach(var line in validLines)
                {
                    // The point lies between j1.loc and j2.loc at fraction j1.fractLoc. For
                    // example, fractLoc 0.25 between 0 and 100 gives 25, before the offset and
                    // scale are applied.
                    vectordbl3 p2 = new vectordbl3(
                    (float)((line.j1.fractLoc[0] * line.j2.loc[0] + (1.0f - line.j1.fractLoc[0]) * line.j1.loc[0]) - ChasmVentSimModel.minXDim) * unitMultiplier,
                    (float)((line.j1.fractLoc[1] * line.j2.loc[1] + (1.0f - line.j1.fractLoc[1]) * line.j1.loc[1]) - ChasmVentSimModel.minYDim) * unitMultiplier,
                    (float)((line.j1.fractLoc[2] * line.j2.loc[2] + (1.0f - line.j1.fractLoc[2]) * line.j1.loc[2]) - ChasmVentSimModel.minZDim) * unitMultiplier);

                    pointInfoType pointInfo   = GetPointInfoOnLine(p1, line);

                    location.AirwayNumberChannel2        = line.channel1ID;
                    location.FractAirwayNumberChannel2   = pointInfo.fractDistFromLine;
                    location.ClosestAirwayDistance       = GetDistance(p1, p2);

                    // Distances over 10 units are only written to debug output; they still take
                    // part in the closest-airway comparison.
                    if (location.ClosestAirwayDistance > 10)
                    {
                        Debug.WriteLine($@"{location.ClosestAirwayDistance} {p2.x} {p2.y} {p2.z} {location.X} {location.Y} {location.Z}");
                    }

                    // searchDistance[1] holds the closest distance found so far for this station.
                    if (searchDistance[1] > location.ClosestAirwayDistance)
                    {
                        location.Distances.Clear();

                        lock (location.Distances)
                        {
                            location.Distances.Add(location.ClosestAirwayDistance);
                        }

                        // When a closer airway is found, channel 1 is promoted and channel 2 is
                        // reset to -1, so channel 2 only keeps a value after a loop pass that did
                        // not win.
                        location.AirwayNumberChannel1 = location.AirwayNumberChannel2;
                        location.JointID              = joints[line.joint].RefNumber;
                        location.AirwayNumberChannel2 = -1;
                        location.AirwayID             = line.channel1ID;
                        searchDistance[1] = location.ClosestAirwayDistance;
                    }
                }
            });

            return sensorLocations;
        }

        /// <summary>
        /// Maps Sensor (with individual logs of data) to Airways in Ventsim Model based on location value.
        /// </summary>
        /// <param name="noteRecordsData"></param>
        /// <param name="mappedLocations"></param>
        /// <returns></returns>
        public List<TypeVentsimSensor> MapNoteDataToAirways(
            VentSimModel                  model,
            List<TypeVentsimSensor> noteRecordsData,
            List<TypeSensorLocation> mappedLocations)
        {
            var localSelectList = new List<TypeVentsimSensor>();

            // Did not return any notes that were valid, return an empty list.
            if (noteRecordsData.Count == 0) return localSelectList;

            // ConnectMappedLocationFromRecord resulting sensors list back to mapped locations.
            // Some mapped locations may not have any associated records.
            noteRecordsData.AsParallel().ForAll(sensor =>
            {
                // SingleOrDefault throws if two mapped locations share a SensorID; sensors that
                // have no location are dropped.
                sensor.SensorLocation = mappedLocations.SingleOrDefault(s => s.SensorID == sensor.SensorID);
                if (sensor.SensorLocation == null)
                {
                    return;
                }

                // Undoes the unit conversion and adds back the origin offset removed during mapping,
                // so the sensor holds raw model coordinates.
                sensor.X = sensor.SensorLocation.X / _unitMultiplier + ChasmVentSimModel.minXDim;
                sensor.Y = sensor.SensorLocation.Y / _unitMultiplier + ChasmVentSimModel.minYDim; 
                sensor.Z = sensor.SensorLocation.Z / _unitMultiplier + ChasmVentSimModel.minZDim;
                sensor.AirwayID = sensor.SensorLocation.AirwayID;

                lock (localSelectList)
                {
                    localSelectList.Add(sensor);
                }
            });

            // Sensors whose location has no positive AirwayID are removed; the ordering is by
            // the mapped AirwayID, then time, then the largest absolute value.
            localSelectList = localSelectList
                              .Where(r => r.SensorLocation.AirwayID > 0)
                              .OrderBy(r => r.AirwayID)
                              .ThenBy(r => r.DateTimeValue)
                              .ThenByDescending(r => Math.Abs(r.Value))
                              .ToList();

            // Assume that all records in localSelectList are for the only EXISTING Airway in the Model,
            // and thus only update the Airway data and exit.
            if (ChasmVentSimModel.AirwayIDShown != -1)
            {
                // With a single airway shown, the display is refreshed and the shown airway is
                // backed up, but no values are written to airways.
                UpdateGraphicsForNoteDataBoxes?.Invoke();

                // Add the airway backup of its existing variables prior to creating DataBox
                ChasmVentSimModel.GetSingleton().AirwaysBackup.Add(ChasmVentSimModel.AirwayShown);

                return localSelectList;
            }

            var mapped = localSelectList.GroupBy(l => l.AirwayID);

            // Groups run in parallel; MapRecordsToAirway locks each airway, so the model's airways
            // are written concurrently, each from one group at a time.
            mapped.AsParallel().ForAll(m =>
                                       {
                                           // SingleOrDefault throws if two airways share an ID;
                                           // unknown IDs are only logged.
                                           var airway = model.AirwaysArray.SingleOrDefault( a => a.ID == m.Key);
                                           if (null != airway)
                                               MapRecordsToAirway(airway, m.ToList());
                                           else
                                           {
                                               Debug.WriteLine(
                                                               $@"Airway: {m.Key} mentioned by {m.ToList().Count} Sensors, but not found in model.");
                                           }
                                       });

            return localSelectList;
        }

        public async Task UpdateSingleAirwayMappedData(Airway airway)
        {
            // Clears the old values first so that only records for FromSensorID decide the new
            // values.
            airway.Velocity         = null;
            airway.VelocityDateTime = null;
            airway.Temperature         = null;
            airway.TemperatureDateTime = null;
            airway.Pressure         = null;
            airway.PressureDateTime = null;

            ModelMappingDataFilterParams filter = new ModelMappingDataFilterParams
                                                  {
                                                      StationId = airway.FromSensorID
                                                  };

            await _notesDataAccess.GetModelMappingData(filter);
            List<TypeVentsimSensor> sensorRecords = _notesDataAccess.MappedVentsimNoteDataCache;

            MapRecordsToAirway(airway, sensorRecords);
        }
        
        private void SetNoteDataOnAirway(Airway airway, TypeVentsimSensor record, ref DateTime? dateTime, string sourceName = null)
        {
            // A record replaces the stored value only when it is newer than the stored time, so
            // for equal timestamps the first one seen wins. The comparison uses MeasureTime, but
            // DateTimeValue is what gets stored.
            if (dateTime == null || record.MeasureTime > dateTime)
            {
                SetVentsimNoteValueOnAirway(airway, record.Value, record.RecordType);
                dateTime = record.DateTimeValue;
            }
        }
        
        private void MapRecordsToAirway(Airway airway, List<TypeVentsimSensor> records)
        {
            // Set Airway values and their DateTime for Velocity, Temperature and Pressure,
            // keeping the latest record of each type.
            lock (airway)
            {
                // Record types 4, 1/3 and 2 map to velocity, temperature and pressure; other types
                // are ignored. The mapping must stay in line with SetVentsimNoteValueOnAirway.
                foreach (TypeVentsimSensor record in records)
                {
                    switch (record.RecordType)
                    {
                        case 4:
                            SetNoteDataOnAirway(airway, record, ref airway.VelocityDateTime);
                            break;

                        case 1:
                        case 3:
                            SetNoteDataOnAirway(airway, record, ref airway.TemperatureDateTime);
                            break;

                        case 2:
                            SetNoteDataOnAirway(airway, record, ref airway.PressureDateTime);
                            break;
                    }
                }
            }
        }

        private string GetStringLongerThan(string s, int minChars)
        {
            // Returns null when s is null or when its length is at most minChars.
            return s?.Length > minChars
                       ? s
                       : null;
        }
        
        /// <summary>
        /// Uses the same type codes as MapRecordsToAirway; the value is stored as given, with no
        /// unit conversion.
        /// </summary>
        public void SetVentsimNoteValueOnAirway(Airway mappedAirway, float recordMetricValue, int recordType)
        {
            switch (recordType)
            {
                case 4:
                    mappedAirway.Velocity = recordMetricValue;
                    break;

                case 1:
                case 3:
                    mappedAirway.Temperature = recordMetricValue;
                    break;

                case 2:
                    mappedAirway.Pressure = recordMetricValue;
                    break;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds a line segment between the two joints of each visible airway, with j1.fractLoc the
        /// fraction along it of the airway's point nearest to the given location.
        /// </summary>
        private lineSegmentTrue[] PrepareAirwayLocations(VentSimModel model, List<int> visibleAirwaysCache, vectordbl3 location)
        {
            return visibleAirwaysCache.Select(id => model.AirwaysArray[id]).Select(airway =>
            {
                var line = new lineSegmentTrue { channel1ID = airway.ID, joint = model.JointsGroup.JointArray.IndexOf(airway.FromJoint) };
                line.j1.loc = new[] { airway.X(0), airway.Y(0), airway.Z(0) };
                line.j2.loc = new[] { airway.X(1), airway.Y(1), airway.Z(1) };
                double fraction = GetPointInfoOnLine(location, line).fractDistFromLine;
                line.j1.fractLoc = new[] { fraction, fraction, fraction };
                return line;
            }).ToArray();
        }

        /// <summary>
        /// Projects a point onto a line segment, giving the fraction along it (0 at j1, 1 at j2) of
        /// the segment's point nearest to it.
        /// </summary>
        private pointInfoType GetPointInfoOnLine(vectordbl3 point, lineSegmentTrue line)
        {
            double[] p = { point.x, point.y, point.z }, a = line.j1.loc, b = line.j2.loc;
            double along = 0, lengthSquared = 0;
            for (int i = 0; i < 3; i++)
            {
                along         += (p[i] - a[i]) * (b[i] - a[i]);
                lengthSquared += (b[i] - a[i]) * (b[i] - a[i]);
            }

            return new pointInfoType { fractDistFromLine = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, along / lengthSquared)) };
        }

        /// <summary>
        /// Determines if projected distance is within bounding box zone dimensions
        /// Faster to discard potentially irrelevant airways than to test closest
        /// distance in all cases.
        /// </summary>
        /// <param name="zone">Zone defined as min-max values pairs for x,y,z.</param>
        /// <param name="distance">Distance between test point and each airway.</param>
        /// <returns></returns>
        bool IsWithinZone(
            TypeSensorLocation location,
            Vector3[] zone, float distance)
        {
            // zone[0] is the maximum corner and zone[1] the minimum one; a location without
            // coordinates is outside.
            return location.X >= zone[1].X - distance && location.X <= zone[0].X + distance
                && location.Y >= zone[1].Y - distance && location.Y <= zone[0].Y + distance
                && location.Z >= zone[1].Z - distance && location.Z <= zone[0].Z + distance;
        }

        /// <summary>
        /// Gets the bounding box for the zone given.  Two dimensional matrix of vector3 location points and objects.
        /// 0 index contains maximum values.
        /// 1 index contains minimum values.
        /// Second index contains the points in clockwise manner.
        /// 0 index for each side is the maximum.
        /// 1 index for each side is the minimum.
        /// </summary>
        /// <returns></returns>
        public Vector3[] GetTrueBoundingBox(
            VentSimModel model,
            List<int>    visibleAirwaysCache)
        {
            // Each extreme comes from the X, Y and Z at index 0 of each visible airway, so an
            // airway's other coordinates do not widen the box.
            float minXValue = (float) visibleAirwaysCache.Min(id => model.AirwaysArray[id].X (0));
            float minYValue = (float) visibleAirwaysCache.Min(id => model.AirwaysArray[id].Y (0));
            float minZValue = (float) visibleAirwaysCache.Min(id => model.AirwaysArray[id].Z (0));

            float maxXValue = (float) visibleAirwaysCache.Max(id => model.AirwaysArray[id].X (0));
            float maxYValue = (float) visibleAirwaysCache.Max(id => model.AirwaysArray[id].Y (0));
            float maxZValue = (float) visibleAirwaysCache.Max(id => model.AirwaysArray[id].Z (0));

            return GetBoundingBox(minXValue, minYValue, minZValue, maxXValue, maxYValue, maxZValue);
        }

        /// <summary>
        /// Gets the bounding box for the zone given.  Two dimensional matrix of vector3 location points and objects.
        /// 0 index contains maximum values.
        /// 1 index contains minimum values.
        /// Second index contains the points in clockwise manner.
        /// 0 index for each side is the maximum.
        /// 1 index for each side is the minimum.
        /// </summary>
        /// <returns></returns>
        public static Vector3[] GetBoundingBox(
            float minX, float minY, float minZ,
            float maxX, float maxY, float maxZ)
        {
            // Slot 0 is the all-maximum corner and slot 1 the all-minimum corner; the other six
            // corners follow in the order shown.
            return new Vector3[8]
                   {
                       new Vector3(maxX, maxY, maxZ),
                       new Vector3(minX, minY, minZ),
                       new Vector3(minX, minY, maxZ),
                       new Vector3(minX, maxY, minZ),
                       new Vector3(maxX, minY, minZ),
                       new Vector3(maxX, minY, maxZ),
                       new Vector3(maxX, maxY, minZ),
                       new Vector3(minX, maxY, maxZ)
                   };
        }

        private double GetDistance(vectordbl3 location1, vectordbl3 location2)
        {
            // Euclidean distance in three dimensions. For example, (0,0,0) to (3,4,12) gives
            // sqrt(9 + 16 + 144) = 13.
            var (x, y, z) = (location1.x - location2.x, location1.y - location2.y, location1.z - location2.z);

            var pX = Math.Pow(x, 2);
            var pY = Math.Pow(y, 2);
            var pZ = Math.Pow(z, 2);

            return Math.Sqrt(pX + pY + pZ);
        }

        /// <summary>
        /// Searches airway list for horizontal bearing between joints
        /// </summary>
        /// <param name="airway">The provided airway to have bearing checked.</param>
        /// <returns></returns>
        public int GetHorizontalBearing(Airway airway)
        {
            // Degrees clockwise from north (+Y) towards east (+X), from the first joint to the second.
            double bearing = Math.Atan2(airway.X(1) - airway.X(0), airway.Y(1) - airway.Y(0)) * 180 / Math.PI;
            return (int)Math.Round(bearing + 360) % 360;
        }

        /// <summary>
        /// Gets the vertical bearing, if not flat
        /// </summary>
        /// <param name="airway">The provided airway</param>
        /// <returns></returns>
        public int GetVerticalBearing(Airway airway)
        {
            // Degrees of inclination, up positive: 0 for a flat airway, 90 for one going straight up.
            double horizontal = Math.Sqrt(Math.Pow(airway.X(1) - airway.X(0), 2) + Math.Pow(airway.Y(1) - airway.Y(0), 2));
            return (int)Math.Round(Math.Atan2(airway.Z(1) - airway.Z(0), horizontal) * 180 / Math.PI);
        }
        #endregion
    }
}
