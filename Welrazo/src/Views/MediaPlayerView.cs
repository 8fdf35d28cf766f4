/*
 * Declares a Xamarin.Forms view that holds media-player state only as bindable properties, with no
 * drawing or playback logic of its own. Each property pairs a public static BindableProperty
 * field, registered with MediaPlayerView as owner, with an instance wrapper that only forwards to
 * GetValue and SetValue. Values set from XAML bindings and from code therefore land in the same
 * store. The media address is split into separate string parts, and the file is described by name,
 * id and an audio flag. Playback is described by length, position, speed and a playing flag, and
 * three ICommand slots let the view pass taps and errors back to whatever binds them.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.Views
{
    public class MediaPlayerView : View
    {
        /// <summary>
        /// Registered with string.Empty rather than null as default, so reading Authority before
        /// anything is set yields an empty string; no validateValue or propertyChanged delegate is
        /// passed, so any string, including null from a binding, is stored as given.
        /// </summary>
        public static readonly BindableProperty AuthorityProperty =
            BindableProperty.Create(
                        nameof(Authority),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        /// <summary>
        /// nameof(Authority) in the registration above fixes the name that bindings and
        /// PropertyChanged use, so renaming this wrapper also renames the bindable property; a new
        /// property needs the same field-plus-wrapper pair with typeof(MediaPlayerView) as owner.
        /// </summary>
        public string Authority
        {
            get => (string)GetValue(AuthorityProperty);
            set => SetValue(AuthorityProperty, value);
        }


        /// <summary>
        /// EncodedAuthority, EncodedFragment and EncodedPath sit beside Authority and Path as
        /// independent strings; nothing here derives one form from the other, so each form a
        /// consumer reads has to be set on its own.
        /// </summary>
        public static readonly BindableProperty EncodedAuthorityProperty =
            BindableProperty.Create(
                        nameof(EncodedAuthority),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string EncodedAuthority
        {
            get => (string)GetValue(EncodedAuthorityProperty);
            set => SetValue(EncodedAuthorityProperty, value);
        }

        public static readonly BindableProperty EncodedFragmentProperty =
            BindableProperty.Create(
                        nameof(EncodedFragment),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string EncodedFragment
        {
            get => (string)GetValue(EncodedFragmentProperty);
            set => SetValue(EncodedFragmentProperty, value);
        }

        public static readonly BindableProperty EncodedPathProperty =
            BindableProperty.Create(
                        nameof(EncodedPath),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string EncodedPath
        {
            get => (string)GetValue(EncodedPathProperty);
            set => SetValue(EncodedPathProperty, value);
        }

        public static readonly BindableProperty PathProperty =
            BindableProperty.Create(
                        nameof(Path),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        public static readonly BindableProperty SchemeProperty =
            BindableProperty.Create(
                        nameof(Scheme),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string Scheme
        {
            get => (string)GetValue(SchemeProperty);
            set => SetValue(SchemeProperty, value);
        }

        public static readonly BindableProperty MediaFileNameProperty =
            BindableProperty.Create(
                        nameof(MediaFileName),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string MediaFileName
        {
            get => (string)GetValue(MediaFileNameProperty);
            set => SetValue(MediaFileNameProperty, value);
        }

        /// <summary>
        /// Typed long? with a null default so an unset id stays distinguishable from an id of 0;
        /// the getter's (long?) cast turns the stored null back into an empty nullable instead of
        /// throwing.
        /// </summary>
        public static readonly BindableProperty MediaFileIdProperty =
        BindableProperty.Create(
                    nameof(MediaFileId),
                    typeof(long?),
                    typeof(MediaPlayerView),
                    defaultValue: null);

        public long? MediaFileId
        {
            get => (long?)GetValue(MediaFileIdProperty);
            set => SetValue(MediaFileIdProperty, value);
        }

        public static readonly BindableProperty MediaFileNSUrlProperty =
            BindableProperty.Create(
                        nameof(MediaFileNSUrl),
                        typeof(string),
                        typeof(MediaPlayerView),
                        defaultValue: string.Empty);

        public string MediaFileNSUrl
        {
            get => (string)GetValue(MediaFileNSUrlProperty);
            set => SetValue(MediaFileNSUrlProperty, value);
        }

        public static readonly BindableProperty IsAudioFileProperty =
            BindableProperty.Create(
                        nameof(IsAudioFile),
                        typeof(bool),
                        typeof(MediaPlayerView),
                        defaultValue: false);

        public bool IsAudioFile
        {
            get => (bool)GetValue(IsAudioFileProperty);
            set => SetValue(IsAudioFileProperty, value);
        }

        /// <summary>
        /// RecordLength and PlayerPosition both default to 1 rather than 0, and no validateValue is
        /// passed, so zero or negative ints are accepted exactly as set.
        /// </summary>
        public static readonly BindableProperty RecordLengthProperty =
            BindableProperty.Create(
                        nameof(RecordLength),
                        typeof(int),
                        typeof(MediaPlayerView),
                        defaultValue: 1);

        public int RecordLength
        {
            get => (int)GetValue(RecordLengthProperty);
            set => SetValue(RecordLengthProperty, value);
        }

        public static readonly BindableProperty PlayerPositionProperty =
            BindableProperty.Create(
                        nameof(PlayerPosition),
                        typeof(int),
                        typeof(MediaPlayerView),
                        defaultValue: 1);

        public int PlayerPosition
        {
            get => (int)GetValue(PlayerPositionProperty);
            set => SetValue(PlayerPositionProperty, value);
        }

        /// <summary>
        /// The default is written as 1d because BindableProperty.Create checks that the default
        /// value matches typeof(double); a plain 1 would be a boxed int and the registration would
        /// throw when the type is first initialized.
        /// </summary>
        public static readonly BindableProperty PlaybackSpeedProperty =
            BindableProperty.Create(
                        nameof(PlaybackSpeed),
                        typeof(double),
                        typeof(MediaPlayerView),
                        defaultValue: 1d);

        public double PlaybackSpeed
        {
            get => (double)GetValue(PlaybackSpeedProperty);
            set => SetValue(PlaybackSpeedProperty, value);
        }

        /// <summary>
        /// IsPlaying starts false; like every wrapper here it writes through SetValue, which raises
        /// PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public static readonly BindableProperty IsPlayingProperty =
            BindableProperty.Create(
                nameof(IsPlaying),
                typeof(bool),
                typeof(MediaPlayerView),
                defaultValue: false);

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            set => SetValue(IsPlayingProperty, value);
        }

        /// <summary>
        /// All three command properties default to null, so code that raises them has to check for
        /// null and CanExecute before calling Execute.
        /// </summary>
        public static readonly BindableProperty ViewTappedCommandProperty =
            BindableProperty.Create(
                nameof(ViewTappedCommand),
                typeof(ICommand),
                typeof(MediaPlayerView),
                defaultValue: default);

        public ICommand ViewTappedCommand
        {
            get => (ICommand)GetValue(ViewTappedCommandProperty);
            set => SetValue(ViewTappedCommandProperty, value);
        }

        public static readonly BindableProperty InitializationErrorCommandProperty =
            BindableProperty.Create(
                nameof(InitializationErrorCommand),
                typeof(ICommand),
                typeof(MediaPlayerView),
                defaultValue: default);

        public ICommand InitializationErrorCommand
        {
            get => (ICommand)GetValue(InitializationErrorCommandProperty);
            set => SetValue(InitializationErrorCommandProperty, value);
        }

        public static readonly BindableProperty PlaybackSpeedUnavailableErrorCommandProperty =
            BindableProperty.Create(
                nameof(PlaybackSpeedUnavailableErrorCommand),
                typeof(ICommand),
                typeof(MediaPlayerView),
                defaultValue: default);

        public ICommand PlaybackSpeedUnavailableErrorCommand
        {
            get => (ICommand)GetValue(PlaybackSpeedUnavailableErrorCommandProperty);
            set => SetValue(PlaybackSpeedUnavailableErrorCommandProperty, value);
        }
    }
}
