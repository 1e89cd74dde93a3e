using System;

namespace BralaNex;

/// <summary>
/// Takes a new level plan (date, comment, active flag, PDF); OK hands it on through
/// PlanAdded, and the caller adds it to its list.
/// </summary>
public class AddLevelPlanForm : EditLevelPlanSingle
{
    public event EventHandler<LevelPlanDataModel> PlanAdded;

    public AddLevelPlanForm()
        : base(VentsimNote.GetNotesDataAccess(), VentsimNote.GetVentsimNoteLookups(),
              new LevelPlanDataModel { Id = Guid.NewGuid(), Date = DateTime.Today, IsActive = true })
    {
        Name = "AddLevelPlanForm";
    }

    protected override void OkButton_Click(object sender, EventArgs e)
    {
        base.OkButton_Click(sender, e);
        PlanAdded?.Invoke(this, plan);
    }
}
