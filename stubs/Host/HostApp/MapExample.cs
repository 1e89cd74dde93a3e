// Stand-in for the host program: its `map` argument builds a small airway model, stores stations
// and readings in a temporary offline database, maps them onto the model and prints each airway.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;
using ChasmCommon;
using VentsimObjects;

namespace Host
{
    public static class MapExample
    {
        public static void Run(string[] args) => RunAsync().GetAwaiter().GetResult();

        private static async Task RunAsync()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                var dataAccess = new NotesDataAccess(file);
                var mapper = new ModelMapper(dataAccess);

                // The model: a square of four airways on one level and a raise up to its north-east corner.
                VentSimModel model = ChasmVentSimModel.GetSingleton();
                Joint[] joints =
                {
                    new Joint { RefNumber = 101, X = 0, Y = 0, Z = 0 }, new Joint { RefNumber = 102, X = 100, Y = 0, Z = 0 },
                    new Joint { RefNumber = 103, X = 100, Y = 100, Z = 0 }, new Joint { RefNumber = 104, X = 0, Y = 100, Z = 0 },
                    new Joint { RefNumber = 105, X = 100, Y = 100, Z = -50 },
                };
                model.JointsGroup.JointArray.AddRange(joints);
                foreach (var (id, from, to) in new[] { (1, 0, 1), (2, 1, 2), (3, 2, 3), (4, 3, 0), (5, 4, 2) })
                    model.AirwaysArray.Add(new Airway { ID = id, FromJoint = joints[from], ToJoint = joints[to] });
                var visibleAirways = Enumerable.Range(0, model.AirwaysArray.Count).ToList();

                // The notes: record types, a mine, level and group, stations beside airways 1, 2 and 5
                // and one outside the model, and their readings.
                await dataAccess.ProcessChangesAsync(new[]
                {
                    new RecordTypeDataModel { Id = 1, ShortName = "T", Name = "Temperature" },
                    new RecordTypeDataModel { Id = 2, ShortName = "P", Name = "Pressure" },
                    new RecordTypeDataModel { Id = 4, ShortName = "V", Name = "Velocity" },
                });
                var mine = new MineDataModel { Name = "Example Mine", IsActive = true };
                var level = new LevelDataModel { Name = "Level 1" };
                var group = new GroupDataModel { Name = "Ventilation" };
                await dataAccess.ProcessChangesAsync(new[] { mine });
                await dataAccess.ProcessChangesAsync(new[] { level });
                await dataAccess.ProcessChangesAsync(new[] { group });
                StationDataModel Station(string name, double x, double y, double z) => new StationDataModel
                {
                    StationName = name, MineId = mine.Id, LevelId = level.Id, GroupId = group.Id, Area = 20, AreaUnit = "m2", X = x, Y = y, Z = z,
                };
                var stations = new[] { Station("S1", 40, 2, 0), Station("S2", 97, 60, 1), Station("S3", 101, 99, -30), Station("S4", 300, 300, 0) };
                await dataAccess.ProcessChangesAsync(stations);
                RecordDataModel Record(StationDataModel station, int day, params (int type, double value)[] values) => new RecordDataModel
                {
                    StationId = station.Id,
                    RecordDate = new DateTime(2026, 5, day, 8, 0, 0),
                    SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel>(
                        values.Select(v => new SelectedRecordTypeDataModel { RecordTypeId = v.type, Value = v.value }).ToList()),
                };
                await dataAccess.ProcessChangesAsync(new[]
                {
                    Record(stations[0], 1, (4, 2.5), (1, 20.0)), Record(stations[0], 2, (4, 3.1), (1, 21.5)),
                    Record(stations[1], 1, (2, 101.3), (1, 24.0)), Record(stations[2], 2, (4, 6.0)), Record(stations[3], 2, (4, 9.9)),
                });

                var filter = new ModelMappingDataFilterParams();
                Console.WriteLine("GetNoteLocationsOnlyAsync: " + await mapper.GetNoteLocationsOnlyAsync(model, visibleAirways, filter));
                foreach (var location in await mapper.GetMappedLocations(model, visibleAirways, filter))
                    Console.WriteLine($"Station {stations.Single(s => s.Id == location.SensorID).StationName} at ({location.X}, {location.Y}, {location.Z}): "
                        + (location.AirwayID > 0 ? $"airway {location.AirwayID}, joint {location.JointID}" : "not mapped"));

                Console.WriteLine("GetNoteDataAsync: " + await mapper.GetNoteDataAsync(model, filter, visibleAirways));
                Print(mapper, model);

                model.AirwaysArray.ForEach(mapper.ClearAirwayData);
                List<TypeSensorLocation> locations = await mapper.MapLocationsToAirways(model, null, visibleAirways);
                await dataAccess.GetModelMappingData(filter);
                var mapped = mapper.MapNoteDataToAirways(model, dataAccess.MappedVentsimNoteDataCache, locations);
                Console.WriteLine($"MapNoteDataToAirways, after ClearAirwayData: {mapped.Count} readings on airways");
                Print(mapper, model);

                Console.WriteLine("Data sources:");
                foreach (var source in await mapper.GetSensorTypeFromNoteDataAsync(filter))
                    Console.WriteLine($"  station {stations.Single(s => s.Id == source.SensorID).StationName}, type {source.RecordType}: "
                        + $"min {source.MinRecordedValue}, max {source.MaxRecordedValue}, average {source.AverageValue}");
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static void Print(ModelMapper mapper, VentSimModel model)
        {
            string Value(float? value, DateTime? time) => value == null ? "-" : $"{value} ({time:yyyy-MM-dd})";
            foreach (var airway in model.AirwaysArray)
                Console.WriteLine($"  Airway {airway.ID} (bearing {mapper.GetHorizontalBearing(airway)}, inclination {mapper.GetVerticalBearing(airway)}): "
                    + $"velocity {Value(airway.Velocity, airway.VelocityDateTime)}, temperature {Value(airway.Temperature, airway.TemperatureDateTime)}, "
                    + $"pressure {Value(airway.Pressure, airway.PressureDateTime)}");
        }
    }
}
