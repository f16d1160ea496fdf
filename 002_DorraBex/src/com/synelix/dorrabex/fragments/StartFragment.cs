/*
 * Builds the home screen: a grid of navigation tiles and a privacy prompt. OnCreateView first
 * fills a fixed list of six navigation targets, then sizes and fills the grid, then checks privacy
 * approval. Tile size and column count come from the window size: two columns in portrait, three
 * in landscape. The grid width is recomputed from the tiles so the grid fits them exactly. A tile
 * click maps its position to the same list and navigates through the core singleton.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using DorraBex.enums;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.uihandler;

namespace com.synelix.dorrabex.fragments
{
    public class StartFragment : ServtoothFragment
    {
        /// <summary>
        /// The order of this list is the tile order. The adapter and the click listener share it,
        /// so a grid position indexes straight into it.
        /// </summary>
        private List<int> _startNavList;

        public StartFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.start_new, container, false);

            InitStartNavList();

            InitNavGrid(view);
            CheckPrivacyAgreement();

            return view;
        }

        public void InitStartNavList()
        {
            // Must run before InitNavGrid, which hands this list to the adapter and to the
            // listener.
            this._startNavList = new List<int>()
            {
                ServtoothCore.NAV_SITE_STATUS,
                ServtoothCore.NAV_PCM_CONFIGURATION,
                ServtoothCore.NAV_DATA_SET,
                ServtoothCore.NAV_SERVICE,
                ServtoothCore.NAV_SETTINGS,
                ServtoothCore.NAV_HELP
            };
        }

        private void InitNavGrid(View view)
        {
            GridView navGrid = view.FindViewById<GridView>(Resource.Id.start_nav_grid);

            Android.Util.DisplayMetrics metrics;

            int screenWidth, screenHeight;

            //get the width based on the platform version
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                metrics = Context.Resources.DisplayMetrics;
                Android.Views.WindowMetrics windowMetrics = ((AndroidX.AppCompat.App.AppCompatActivity)Context).WindowManager.CurrentWindowMetrics;
                screenWidth = windowMetrics.Bounds.Width();
                screenHeight = windowMetrics.Bounds.Height();
            }
            else
            {
                metrics = new Android.Util.DisplayMetrics();
                ((AndroidX.AppCompat.App.AppCompatActivity)Context).WindowManager
                    .DefaultDisplay.GetMetrics(metrics);
                screenWidth = metrics.WidthPixels;
                screenHeight = metrics.HeightPixels;
            }

            // Falls back to a density of 1 when there are no metrics, so the dp values below
            // become plain pixels.
            float density = metrics != null ? metrics.Density : 1.0f;
            int gridColumnMargin = (int)(10.0f * density);

            int tilesPerRow;

            // A square or taller window counts as portrait and gets 2 columns. A wider window gets
            // 3.
            if (screenHeight >= screenWidth)
            {
                tilesPerRow = 2;
            }
            else
            {
                tilesPerRow = 3;
            }

            int tileSizePx = this.CalcTileSize(screenWidth, tilesPerRow, density, gridColumnMargin);

            // Calc grid width from tile size, ugly hack
            int gridWidth = tilesPerRow * tileSizePx + tilesPerRow * gridColumnMargin - gridColumnMargin;
            this.SetNavGridWidth(navGrid, gridWidth);

            navGrid.SetNumColumns(tilesPerRow);

            ArrayAdapter<int> gridAdapter = new NavigationArrayAdapter(Context, Resource.Layout.start_new_grid_item, this._startNavList, false, tileSizePx);
            navGrid.Adapter = gridAdapter;

            navGrid.OnItemClickListener = new NavGridClickListener(this._startNavList);
        }

        private void CheckPrivacyAgreement()
        {
            // Shown only while approval is anything other than Approved and the fragment is
            // attached. NAV_PRIVACY and false are passed to the dialog.
            if (this.Core.CheckPrivacyApproved() != PrivacyState.Approved && IsAdded)
            {
                CommonAlertDialog.Show(
                    ParentFragmentManager,
                    Resource.String.dialog_privacy_title,
                    GetString(Resource.String.dialog_privacy_body),
                    ServtoothCore.NAV_PRIVACY,
                    false
                );
            }
        }

        /// <summary>
        /// Each tile gets an equal share of the width minus 20 dp and one column margin, clamped to
        /// 120 to 180 dp. For example, at density 2 and 1080 px with 2 tiles: 540-60 = 480, which
        /// is clamped to 360.
        /// </summary>
        private int CalcTileSize(int screenWidth, int tilesPerRow, float density, int gridColumnMargin)
        {
            // Evaluating max and min
            int minTileSize = (int)(120.0f * density);
            int maxTileSize = (int)(180.0f * density);

            // Evaluating tile size
            int rowElementMargin = (int)(20.0f * density) + gridColumnMargin;

            int tileSize = screenWidth / tilesPerRow - rowElementMargin;

            if (tileSize < minTileSize)
            {
                tileSize = minTileSize;
            }

            if (tileSize > maxTileSize)
            {
                tileSize = maxTileSize;
            }

            return tileSize;
        }

        private void SetNavGridWidth(GridView navGrid, int gridWidth)
        {
            // Changes the existing layout parameters and assigns them back so the new width is
            // applied.
            ViewGroup.LayoutParams layoutParams = navGrid.LayoutParameters;
            layoutParams.Width = gridWidth;
            navGrid.LayoutParameters = layoutParams;
        }

        private class NavGridClickListener : Java.Lang.Object, AdapterView.IOnItemClickListener
        {
            private readonly List<int> _startNavList;

            public NavGridClickListener(List<int> startNavList)
            {
                this._startNavList = startNavList;
            }

            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                ServtoothCore core = ServtoothCore.GetInstance();
                // Ignores positions outside the list. The shared core instance is fetched directly
                // because this listener holds no fragment reference.
                if (position >= 0 && position < this._startNavList.Count)
                {
                    core.NavigateTo(this._startNavList[position]);
                }
            }
        }

        #region Callbacks

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.frag_start_header);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_START;
        }

        #endregion
    }
}
