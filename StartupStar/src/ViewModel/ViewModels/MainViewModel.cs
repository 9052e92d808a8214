/*
 * Root view model: it holds the current view, creates the DataViewModel and controls a dark
 * overlay. Turning the overlay on also exposes a single shared blur effect.
 */
namespace StartupStar.ViewModel.ViewModels;

using System.Windows;
using System.Windows.Media.Effects;
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using StartupStar.Model.Enum;
using StartupStar.View;

public class MainViewModel : BaseViewModel
{
    public static MainViewModel This;
    private VisibleView _actualView;

    public DataViewModel MDataViewModel { get; set; }

    public MainViewModel()
    {
        This = this;
        MDataViewModel = new DataViewModel();
    }

    public VisibleView ActualView
    {
        get => _actualView;
        set => SetProperty(ref _actualView, value);
    }

    private static readonly BlurEffect _blurEffectShow = new();

    /// <summary>
    /// Returns null while the overlay is collapsed, which removes the blur.
    /// </summary>
    public BlurEffect BlurEffectShow => DarkVisibility == Visibility.Visible ? _blurEffectShow : null;

    private Visibility _darkVisibility = Visibility.Collapsed;
    public Visibility DarkVisibility
    {
        get => _darkVisibility;
        set
        {
            // BlurEffectShow is derived from this value, so its notification is raised after every
            // set.
            SetProperty(ref _darkVisibility, value);
            InvokePropertyChanged(nameof(BlurEffectShow));
        }
    }
}
