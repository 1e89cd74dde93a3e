/*
 * Checks how ModelMapper places stored stations onto airways of the model and how readings then
 * land on those airways. The model comes from a singleton, so the constructor clears its airways
 * and joints and rebuilds two parallel airways before every test. Each test has its own temporary
 * database file, which Dispose deletes. Stations and records are stored through NotesDataAccess
 * first; the mapper then reads them back with the _visible list and a default
 * ModelMappingDataFilterParams.
 */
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
using Xunit;

namespace BralaNex.Tests
{
	public class ModelMapperTests : IDisposable
	{
		/// <summary>
		/// A new file per test instance, so stations stored by one test never appear in another.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		private readonly NotesDataAccess _data;
		private readonly ModelMapper _mapper;
		/// <summary>
		/// The same model object serves every test, which is why the constructor clears it rather
		/// than relying on a fresh model.
		/// </summary>
		private readonly VentSimModel _model = ChasmVentSimModel.GetSingleton();
		private readonly List<int> _visible = new() { 0, 1 };

		// Two parallel airways 10 apart: 1 from (0,0,0) east to (100,0,0), 2 from (100,10,0) west to (0,10,0).
		public ModelMapperTests()
		{
			_data = new NotesDataAccess(_file);
			_mapper = new ModelMapper(_data);
			_model.AirwaysArray.Clear();
			_model.JointsGroup.JointArray.Clear();
			var joints = new[] { Joint(0, 0), Joint(100, 0), Joint(100, 10), Joint(0, 10) };
			_model.JointsGroup.JointArray.AddRange(joints);
			_model.AirwaysArray.Add(new Airway { ID = 1, FromJoint = joints[0], ToJoint = joints[1] });
			_model.AirwaysArray.Add(new Airway { ID = 2, FromJoint = joints[2], ToJoint = joints[3] });
		}

		public void Dispose() => File.Delete(_file);

		private static Joint Joint(double x, double y, double z = 0) => new Joint { X = x, Y = y, Z = z };

		private async Task<int> StoreStation(double x, double y)
		{
			var station = new StationDataModel { StationName = $"{x},{y}", X = x, Y = y, Z = 0 };
			await _data.ProcessChangesAsync(new[] { station });
			// ProcessChangesAsync gives the station its Id, and the mapped locations are later
			// looked up by that Id.
			return station.Id;
		}

		private async Task<int> MappedAirway(int stationId) =>
			(await _mapper.GetMappedLocations(_model, _visible, new ModelMappingDataFilterParams())).Single(l => l.SensorID == stationId).AirwayID;

		[Fact]
		public async Task StationsMapToTheirNearestAirway()
		{
			// (50,2) lies 2 from airway 1 at y=0 and 8 from airway 2 at y=10; (30,6) lies 6 from
			// airway 1 and 4 from airway 2, so each maps to the nearer one.
			int nearFirst = await StoreStation(50, 2), nearSecond = await StoreStation(30, 6);

			Assert.Equal(1, await MappedAirway(nearFirst));
			Assert.Equal(2, await MappedAirway(nearSecond));
		}

		[Fact]
		public async Task StationOutsideTheBoxAndItsMarginIsLeftUnmapped()
		{
			// The airways span y from 0 to 10; y=14 is 4 beyond that box and still maps to airway
			// 2, while y=16 is 6 beyond and stays unmapped.
			int insideMargin = await StoreStation(50, 14), outside = await StoreStation(50, 16);

			Assert.Equal(2, await MappedAirway(insideMargin));
			Assert.Equal(0, await MappedAirway(outside));
		}

		[Fact]
		public async Task LatestVelocityReadingEndsOnTheAirway()
		{
			int station = await StoreStation(50, 2);
			RecordDataModel Reading(int day, double velocity) => new RecordDataModel
			{
				StationId = station,
				RecordDate = new DateTime(2026, 5, day),
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel> { new SelectedRecordTypeDataModel { RecordTypeId = 4, Value = velocity } },
			};
			// The later reading is stored first, so the result shows that the newest date wins,
			// not the order of insertion.
			await _data.ProcessChangesAsync(new[] { Reading(2, 3.1), Reading(1, 2.5) });

			Assert.True(await _mapper.GetNoteDataAsync(_model, new ModelMappingDataFilterParams(), _visible));

			// Velocity is held as float, so 3.1 is compared as 3.1f, dated with the later reading;
			// airway 2 has no station near it and keeps a null velocity.
			Assert.Equal(3.1f, _model.AirwaysArray[0].Velocity);
			Assert.Equal(new DateTime(2026, 5, 2), _model.AirwaysArray[0].VelocityDateTime);
			Assert.Null(_model.AirwaysArray[1].Velocity);
		}

		[Fact]
		public async Task ReadingMappedFromFeetKeepsItsStationsPosition()
		{
			int station = await StoreStation(50, 2);
			await _data.ProcessChangesAsync(new[] { new RecordDataModel
			{
				StationId = station,
				RecordDate = new DateTime(2026, 5, 1),
				SelectedRecordTypes = new BindingList<SelectedRecordTypeDataModel> { new SelectedRecordTypeDataModel { RecordTypeId = 4, Value = 2.5 } },
			} });

			// With convertLocationUnits on, the sensor must still come back at the station's own
			// 50 and 2 once rounded to six places.
			var locations = await _mapper.MapLocationsToAirways(_model, null, _visible, convertLocationUnits: true);
			// Loading the mapping data fills MappedVentsimNoteDataCache, which
			// MapNoteDataToAirways reads on the next line, so the load must come first.
			await _data.GetModelMappingData(new ModelMappingDataFilterParams());
			var sensor = Assert.Single(_mapper.MapNoteDataToAirways(_model, _data.MappedVentsimNoteDataCache, locations));

			Assert.Equal((50.0, 2.0), (Math.Round(sensor.X.Value, 6), Math.Round(sensor.Y.Value, 6)));
		}

		[Fact]
		public void HorizontalAndVerticalAirwaysGiveTheirBearings()
		{
			var east = _model.AirwaysArray[0];
			var raise = new Airway { FromJoint = Joint(0, 0, -20), ToJoint = Joint(0, 0, 0) };

			// Airway 1 runs toward +X and gives a horizontal bearing of 90, and airway 2 runs
			// toward −X and gives 270; both are level, so their vertical bearing is 0.
			Assert.Equal((90, 0), (_mapper.GetHorizontalBearing(east), _mapper.GetVerticalBearing(east)));
			Assert.Equal((270, 0), (_mapper.GetHorizontalBearing(_model.AirwaysArray[1]), _mapper.GetVerticalBearing(_model.AirwaysArray[1])));
			// The raise climbs 20 in Z with no horizontal run, which gives a vertical bearing of
			// 90.
			Assert.Equal(90, _mapper.GetVerticalBearing(raise));
		}
	}
}
