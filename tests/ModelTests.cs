/*
 * Checks the production models: which formula details a section shows, the UpdateBarcode counter,
 * the Dispose resets of work orders, the change-only events of StateValueModel and the tank
 * notifier, and rounding in the scale attribute. Each test builds a model from literals and
 * asserts the result directly.
 */
using System.Collections.Generic;
using ControllerLib.Business.Component;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        private static RubberFormulaDetailModel Detail(string no, MeteringEnum state)
        {
            return new RubberFormulaDetailModel { MaterialNo = no, MeteringEnum = state };
        }

        [Fact]
        public void RefreshShowsTheLastCompletedEntryThenPendingOnesInThreeSlots()
        {
            var section = new RubberSectionFormulaModel();
            // Five details: two complete, one metering and two waiting.
            section.FormulaDetailModels.AddRangeNoRefresh(new[]
            {
                Detail("A", MeteringEnum.MeteringComplete), Detail("B", MeteringEnum.MeteringComplete),
                Detail("C", MeteringEnum.Metering), Detail("D", MeteringEnum.WaitMetering), Detail("E", MeteringEnum.WaitMetering)
            });
            section.RefreshCurrentMaterialList();
            // The three slots hold the last complete entry B, then the pending C and D; E does not
            // fit.
            Assert.Equal(new[] { "B", "C", "D" }, System.Array.ConvertAll(section.RubberFormulaDetailModels, m => m.MaterialNo));
            Assert.Equal(MeteringEnum.Metering, section.RubberFormulaDetailModels[1].MeteringEnum);

            // AddRangeNoRefresh replaces the list, so only F is left: it fills slot 0, and the
            // other slots hold no material number.
            section.FormulaDetailModels.AddRangeNoRefresh(new[] { Detail("F", MeteringEnum.WaitMetering) });
            section.RefreshCurrentMaterialList();
            Assert.Equal("F", section.RubberFormulaDetailModels[0].MaterialNo);
            Assert.Equal("", section.RubberFormulaDetailModels[1].MaterialNo ?? "");
        }

        [Fact]
        public void UpdateBarcodeWrapsPast255()
        {
            // One refresh advances UpdateBarcode, so 255 becomes 0.
            var section = new RubberSectionFormulaModel { UpdateBarcode = 255 };
            section.RefreshCurrentMaterialList();
            Assert.Equal(0, section.UpdateBarcode);
        }

        [Fact]
        public void WorkOrderResetsClearTheOrderButKeepWhatTheyLeave()
        {
            var order = new WorkOrderModel { WorkOrderNo = "W1", Batch = 3, TargetBatch = 5, WorkOrderProductionEnum = (WorkOrderProductionEnum)1 };
            // WorkOrderModel's Dispose is expected to clear the number and target, reset the state
            // to Default and empty ScaleFormulaModels.
            order.Dispose();
            Assert.Equal("", order.WorkOrderNo);
            Assert.Equal(0, order.TargetBatch);
            Assert.Equal(WorkOrderProductionEnum.Default, order.WorkOrderProductionEnum);
            Assert.Empty(order.ScaleFormulaModels);

            var mixer = new MixerWorkOrderModel { WorkOrderNo = "W2", Batch = 2, FinishBatch = 2, MixerProcessModels = new List<MixerProcessModel>() };
            // MixerWorkOrderModel's Dispose clears the number, Batch and the process list, but
            // FinishBatch keeps its 2.
            mixer.Dispose();
            Assert.Equal("", mixer.WorkOrderNo);
            Assert.Equal(0, mixer.Batch);
            Assert.Equal(2, mixer.FinishBatch);
            Assert.Null(mixer.MixerProcessModels);
        }

        [Fact]
        public void StateValueRaisesValueChangeOnlyOnAChange()
        {
            var state = new StateValueModel(7);
            var seen = new List<string>();
            state.ValueChange += (index, value) => seen.Add(index + ":" + value);
            // The first set to false matches the starting value and raises nothing; only the two
            // real changes are seen, each tagged with index 7.
            state.Value = false;
            state.Value = true;
            state.Value = true;
            state.Value = false;
            Assert.Equal(new[] { "7:True", "7:False" }, seen);
        }

        [Fact]
        public void TanksForwardACoverClosedOnlyOnTrueToFalse()
        {
            var tanks = new TanksNotify();
            var closed = new List<string>();
            tanks.BucketCoverClosed += (channel, bucket, obj) => closed.Add(channel + "/" + bucket);
            // Only a change of BucketLock from true to false raises BucketCoverClosed, and a
            // repeated false does not. Tank 12 reports channel 3, bucket 1, and tank 11 reports
            // channel 1, bucket 12, as the expected list records.
            tanks.TankNotify[12].BucketLock = true;
            tanks.TankNotify[12].BucketLock = false;
            tanks.TankNotify[12].BucketLock = false;
            tanks.TankNotify[11].BucketLock = true;
            tanks.TankNotify[11].BucketLock = false;
            Assert.Equal(new[] { "3/1", "1/12" }, closed);
        }

        [Fact]
        public void ScaleAttributeRoundsToItsDecimalPlacesAndNamesTheProperty()
        {
            // A DecimalPlace of -2 is expected to round to two places: 12.3456 becomes 12.35.
            var scale = new RubberScaleAttribute { DecimalPlace = -2 };
            var properties = new List<string>();
            scale.PropertyChanged += (s, e) => properties.Add(e.PropertyName);
            scale.ParameterValue = 12.3456;
            scale.Auto = true;
            scale.Auto = true;
            Assert.Equal(12.35, scale.ParameterValue);
            // Setting Auto to the same value a second time raises no second PropertyChanged.
            Assert.Equal(new[] { "ParameterValue", "Auto" }, properties);
        }
    }
}
